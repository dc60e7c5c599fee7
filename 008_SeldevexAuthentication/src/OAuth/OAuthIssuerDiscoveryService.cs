namespace Seldevex.Authentication.OAuth;

/// <summary>
/// The catalog of known IMAP providers, resolved by
/// <see cref="OAuthServiceCollectionExtensions.AddSeldevexOAuth"/> for the issuer discovery.
/// </summary>
public interface IKnownImapProviderCatalog
{
}

/// <summary>
/// Finds the OAuth issuer of a mail server.
/// </summary>
public interface IOAuthIssuerDiscoveryService
{
}

/// <summary>
/// Issuer discovery over the known-provider catalog and the OAuth protocol client.
/// </summary>
public sealed class OAuthIssuerDiscoveryService(IKnownImapProviderCatalog catalog,
                                                IOAuthProtocolClient protocolClient,
                                                bool allowLoopbackRedirect) : IOAuthIssuerDiscoveryService
{
}
