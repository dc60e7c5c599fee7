using System;

namespace Seldevex.Core.Synchronizers.CalDav;

/// <summary>
/// The task fields a VTODO write carries; the others keep the value the server copy has.
/// </summary>
[Flags]
public enum CalDavTodoFields
{
    None = 0,
    Title = 1,
    Notes = 2,
    DueDate = 4,
    Completed = 8,
    Priority = 16,
    Reminder = 32,
    Categories = 64,
    StartDate = 128,
    Recurrence = 256,
    All = Title | Notes | DueDate | Completed | Priority | Reminder | Categories | StartDate | Recurrence
}
