/*
 * Models a task list of an account with its remote id and version, three delta links, sort
 * position, several flags and the PendingMutation state of a local change. GroupId ties it to an
 * AccountTaskListGroup.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Shared;

public class AccountTaskList
{
    public Guid Id { get; set; }
    public Guid MailAccountId { get; set; }
    /// <summary>
    /// Null when the list sits under no group.
    /// </summary>
    public Guid? GroupId { get; set; }
    public TaskSourceKind SourceKind { get; set; }
    public string Title { get; set; }
    public string ColorHex { get; set; }
    public string RemoteId { get; set; }
    public string RemoteVersion { get; set; }
    public string ListDeltaLink { get; set; }
    public string TaskDeltaLink { get; set; }
    public string DeltaLink { get; set; }
    public int SortOrder { get; set; }
    public bool IsDefault { get; set; }
    public bool IsReadOnly { get; set; }
    public bool HoldsCalendarEvents { get; set; }
    public bool IsSharedCalendarCollection { get; set; }
    public bool IsOutlookDefaultList { get; set; }
    public TaskPendingMutation PendingMutation { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DateTime ModifiedAtUtc { get; set; }
}
