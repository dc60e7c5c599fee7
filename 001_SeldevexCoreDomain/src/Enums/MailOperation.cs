/*
 * Actions on mails; None, value 0, is the default and names no action. Many members come in
 * opposite pairs, such as SetFlag and ClearFlag.
 */
namespace Seldevex.Core.Domain.Enums;

public enum MailOperation
{
    None,
    SaveAs,
    SaveAsEml,
    Print,
    Reply,
    ReplyAll,
    Forward,
    ViewMessageSource,
    Archive,
    UnArchive,
    SoftDelete,
    Move,
    SetFlag,
    ClearFlag,
    MarkAsRead,
    MarkAsUnread,
    MoveToJunk,
    MarkAsNotJunk,
    SetFocused,
    SetOther,
    AlwaysMoveToFocused,
    AlwaysMoveToOther,
    CreateTask,
    CreateEvent,
}
