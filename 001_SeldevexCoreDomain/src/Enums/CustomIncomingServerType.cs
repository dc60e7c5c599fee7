/*
 * Incoming protocol of a custom server; IMAP4 is the only member.
 */
namespace Seldevex.Core.Domain.Enums;

public enum CustomIncomingServerType
{
    IMAP4,
}
