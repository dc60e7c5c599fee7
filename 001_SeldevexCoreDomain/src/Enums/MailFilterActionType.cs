/*
 * What a MailFilterAction does; MarkRead, value 0, is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum MailFilterActionType
{
    MarkRead,
    MarkUnread,
    Flag,
    ClearFlag,
    MoveToFolder,
    Archive,
    AlwaysMoveToJunk,
    AlwaysMoveToInbox,
    Delete,
    PermanentlyDelete,
}
