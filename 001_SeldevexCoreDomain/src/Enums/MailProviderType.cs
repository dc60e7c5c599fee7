/*
 * Provider of a MailAccount: Gmail, Outlook, Office365 or a plain IMAP4 server.
 */
namespace Seldevex.Core.Domain.Enums;

public enum MailProviderType
{
    Gmail,
    Outlook,
    Office365,
    IMAP4,
}
