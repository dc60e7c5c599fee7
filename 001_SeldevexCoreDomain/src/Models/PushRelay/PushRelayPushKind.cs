/*
 * Push kind strings: dotted mailbox names for mailbox events, plus a plain test kind.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class PushRelayPushKind
{
    public const string MailboxChanged = "mailbox.changed";
    public const string MailboxStatus = "mailbox.status";
    public const string MailboxReauth = "mailbox.reauth";
    public const string MailboxError = "mailbox.error";
    public const string MailboxRenew = "mailbox.renew";
    /// <summary>
    /// Test is the only kind without the mailbox. prefix.
    /// </summary>
    public const string Test = "test";
}
