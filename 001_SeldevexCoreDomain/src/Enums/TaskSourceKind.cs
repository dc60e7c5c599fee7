/*
 * Back end a task, list or step belongs to; Local is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum TaskSourceKind
{
    Local,
    CalDav,
    Outlook,
    Google,
}
