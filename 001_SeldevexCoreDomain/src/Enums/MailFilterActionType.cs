namespace Seldevex.Core.Domain.Enums;

public enum MailFilterActionType
{
    MarkRead,
    MarkUnread,
    Flag,
    ClearFlag,
    Move,
    MoveToFolder,
    CopyToFolder,
    Archive,
    MoveToArchive,
    MoveToArchiveFolder,
    MoveToJunk,
    MoveToJunkFolder,
    AlwaysMoveToJunk,
    AlwaysMoveToInbox,
    MoveToInboxFolder,
    IgnoreAlwaysMoveToFolder,
    MoveToTrash,
    MoveToDeletedFolder,
    Delete,
    PermanentlyDelete
}
