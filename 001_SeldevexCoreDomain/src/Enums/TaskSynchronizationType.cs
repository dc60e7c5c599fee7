namespace Seldevex.Core.Domain.Enums;

public enum TaskSynchronizationType
{
    Full,
    Incremental,

    /// <summary>
    /// A periodic check: a CalDAV list whose collection token did not change is skipped (002).
    /// </summary>
    Background
}
