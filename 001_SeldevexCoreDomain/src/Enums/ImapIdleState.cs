/*
 * IDLE state of an IMAP connection; Stopped is the only member.
 */
namespace Seldevex.Core.Domain.Enums;

public enum ImapIdleState
{
    Stopped,
}
