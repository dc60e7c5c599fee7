/*
 * Models a step (subtask) of a task, linked by TaskId, with its own remote id and version,
 * completion, Order and PendingMutation state.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Shared;

public class AccountTaskStep
{
    public Guid Id { get; set; }
    public Guid MailAccountId { get; set; }
    public Guid TaskId { get; set; }
    public TaskSourceKind SourceKind { get; set; }
    public string RemoteId { get; set; }
    public string RemoteVersion { get; set; }
    public string Title { get; set; }
    public bool IsCompleted { get; set; }
    public int Order { get; set; }
    public DateTime? CreatedAtUtc { get; set; }
    public TaskPendingMutation PendingMutation { get; set; }
}
