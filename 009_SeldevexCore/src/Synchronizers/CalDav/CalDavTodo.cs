using System;
using System.Collections.Generic;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Synchronizers.CalDav;

/// <summary>
/// The fields of a task or task step written into one VTODO.
/// </summary>
public sealed class CalDavTodoContent
{
    public string Uid { get; init; } = string.Empty;

    public string Title { get; init; } = string.Empty;

    public string? Notes { get; init; }

    public DateTime? DueDate { get; init; }

    public bool IsCompleted { get; init; }

    public DateTime? CompletedAtUtc { get; init; }

    public TaskPriority Priority { get; init; }

    public DateTime? ReminderUtc { get; init; }

    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();

    public DateTime? StartDate { get; init; }

    public string? RecurrenceRule { get; init; }

    public DateTime? CreatedAtUtc { get; init; }

    /// <summary>
    /// UID of the task a step belongs to (RELATED-TO).
    /// </summary>
    public string? ParentUid { get; init; }

    /// <summary>
    /// A step carries only its title, completion and parent.
    /// </summary>
    public bool IsStep { get; init; }

    /// <summary>
    /// The fields a write of this content sets; the others keep the server copy's values (002).
    /// </summary>
    public CalDavTodoFields Fields { get; init; } = CalDavTodoFields.All;
}

/// <summary>
/// One VTODO as read from iCalendar text.
/// </summary>
public sealed class CalDavTodo
{
    public string Uid { get; init; } = string.Empty;

    public string? ParentUid { get; init; }

    public string? Summary { get; init; }

    public string? Description { get; init; }

    public string? Status { get; init; }

    public DateTime? DueDate { get; init; }

    public DateTime? StartDate { get; init; }

    public bool IsCompleted { get; init; }

    public DateTime? CompletedUtc { get; init; }

    public DateTime? CreatedUtc { get; init; }

    public DateTime? DtStampUtc { get; init; }

    public DateTime? ReminderUtc { get; init; }

    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();

    public string? RecurrenceRule { get; init; }

    public TaskPriority PriorityLevel { get; init; }

    public bool IsImportant => PriorityLevel == TaskPriority.High;

    /// <summary>
    /// X-APPLE-SORT-ORDER, when the server keeps one.
    /// </summary>
    public long? SortOrder { get; init; }
}
