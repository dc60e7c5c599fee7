/*
 * Models one task of an account's task list (TaskListId). Server identity and state (RemoteId,
 * RemoteVersion, RemoteOrder) sit beside the task's own fields: manual order, dates, completion,
 * importance, priority, categories, recurrence and its Steps, which start as an empty list.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Shared;

public class AccountTask
{
    public Guid Id { get; set; }
    public Guid MailAccountId { get; set; }
    public Guid TaskListId { get; set; }
    public TaskSourceKind SourceKind { get; set; }
    public string RemoteId { get; set; }
    public string RemoteVersion { get; set; }
    public string RemoteOrder { get; set; }
    public double? ManualOrder { get; set; }
    public string Title { get; set; }
    public string Notes { get; set; }
    /// <summary>
    /// StartDate and DueDate have no Utc suffix, unlike ReminderAtUtc and CreatedAtUtc; nothing
    /// here sets their DateTimeKind.
    /// </summary>
    public DateTime? StartDate { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? ReminderAtUtc { get; set; }
    public DateTime? MyDayDateUtc { get; set; }
    public bool IsCompleted { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public bool IsImportant { get; set; }
    public TaskPriority Priority { get; set; }

    /// <summary>
    /// The task's categories as TaskFields.JoinCategories stores them.
    /// </summary>
    public string Categories { get; set; }

    /// <summary>
    /// RRULE value of a repeating task.
    /// </summary>
    public string Recurrence { get; set; }

    public bool IsReadOnly { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public List<AccountTaskStep> Steps { get; set; } = [];
}
