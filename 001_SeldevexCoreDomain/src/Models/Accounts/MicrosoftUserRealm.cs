namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// What Microsoft Entra knows about an address before anyone has signed in.
///
/// The payload names which of Microsoft's two sign-on worlds owns the
/// domain, and which login page to open when it is the federated one.
/// </summary>
public sealed record MicrosoftUserRealm(
    MicrosoftNamespaceType NamespaceType,
    string DomainName = null,
    string FederationBrandName = null)
{
    /// <summary>
    /// Conclusion used when the realm could not be determined.
    /// </summary>
    public static MicrosoftUserRealm Unknown { get; } = new(MicrosoftNamespaceType.Unknown);

    /// <summary>The domain belongs to a Microsoft 365 tenant, managed or federated.</summary>
    public bool IsMicrosoft365 => NamespaceType is MicrosoftNamespaceType.Managed or MicrosoftNamespaceType.Federated;
}
