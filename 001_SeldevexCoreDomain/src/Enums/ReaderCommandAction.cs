/*
 * Commands of the mail reader; several mirror MailOperation members, such as Reply and Archive.
 */
namespace Seldevex.Core.Domain.Enums;

public enum ReaderCommandAction
{
    PopOut,
    EditorTheme,
    ReaderView,
    SaveAs,
    Print,
    Reply,
    ReplyAll,
    Forward,
    ViewMessageSource,
    Archive,
    Delete,
    Flag,
    ReadState,
    Junk,
    CreateTask,
    CreateEvent,
}
