namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Where an address should go: Gmail's own sign-in, Outlook's own sign-in, or an
/// IMAP/SMTP provider Seldevex can look up on its own.
/// </summary>
public enum AccountRoute
{
    /// <summary>
    /// NotFound is zero, so an unset route means nothing matched.
    /// </summary>
    NotFound,
    Gmail,
    Outlook,
    Imap,
    Exchange
}
