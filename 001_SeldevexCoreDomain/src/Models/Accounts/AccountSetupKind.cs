namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// What kind of mailbox this setup is building.
///
/// Native is a Google or Microsoft mailbox: signing in gives everything. The rest are
/// Exchange or IMAP/SMTP, which share one setup form.
/// </summary>
public enum AccountSetupKind
{
    /// <summary>
    /// Native is zero, so an unset setup kind reads as Native.
    /// </summary>
    Native,
    SpecialImap,
    Imap,
    Exchange
}
