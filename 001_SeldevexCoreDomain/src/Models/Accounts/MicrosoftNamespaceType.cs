namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Whether Microsoft's directory recognises an Exchange account at all, and how it signs
/// people in.
///
/// The key word being "recognises it as an Exchange account" rather than "healthy one": a
/// Managed account exists (the address is on Exchange Online) whether or not we can use it,
/// which is exactly the Outlook.Safe *.onmicrosoft.com case this has to tell apart. Without
/// this step, password Autodiscover gets asked for those addresses over and over and the only
/// sign this account is Microsoft's is a throttling message.
/// </summary>
public enum MicrosoftNamespaceType
{
    /// <summary>Our own probe did not get an answer we could read.</summary>
    Unknown,

    /// <summary>
    /// The directory reports the domain as cloud-managed by Microsoft.
    /// </summary>
    Managed,
    /// <summary>
    /// Sign-in is handed off to the organisation's own identity provider.
    /// </summary>
    Federated
}
