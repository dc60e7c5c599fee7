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
    UnArchive,
    Archive,
    SoftDelete,
    SetFlag,
    ClearFlag,
    MarkAsRead,
    MarkAsUnread,
    MarkAsNotJunk,
    MoveToJunk,
    CreateTask,
    CreateEvent,
}
