using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Authorization;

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
    /// <summary>
    /// Probes the mail server's host for OAuth metadata; <see cref="OAuthDiscoveryResult.NotOffered"/>
    /// when it publishes none.
    /// </summary>
    Task<OAuthDiscoveryResult> DiscoverAsync(string host, CancellationToken cancellationToken = default);
}

/// <summary>
/// Issuer discovery over the known-provider catalog and the OAuth protocol client.
/// </summary>
public sealed class OAuthIssuerDiscoveryService(IKnownImapProviderCatalog catalog,
                                                IOAuthProtocolClient protocolClient,
                                                bool allowLoopbackRedirect) : IOAuthIssuerDiscoveryService
{
    public async Task<OAuthDiscoveryResult> DiscoverAsync(string host, CancellationToken cancellationToken = default)
    {
        var metadata = await protocolClient.FindHostMetadataAsync(host, cancellationToken).ConfigureAwait(false);
        if (metadata is null)
            return OAuthDiscoveryResult.NotOffered;

        // The probe does not compare the issuer with the host, so an issuer of another owner is
        // shown to the user to confirm before the sign-in trusts it.
        var issuerHost = new Uri(metadata.Issuer!).Host;
        var otherOwner = !RegistrableDomain.AreSame(issuerHost, host.Trim());
        return new OAuthDiscoveryResult
        {
            Profile = new AccountOAuthProfile { Issuer = metadata.Issuer!, TrustSource = OAuthTrustSource.Discovered },
            OfferedWithoutClient = string.IsNullOrWhiteSpace(metadata.RegistrationEndpoint),
            SupportedScopes = metadata.ScopesSupported ?? [],
            RequiresIssuerConfirmation = otherOwner,
            IssuerHost = otherOwner ? issuerHost : null,
        };
    }
}
