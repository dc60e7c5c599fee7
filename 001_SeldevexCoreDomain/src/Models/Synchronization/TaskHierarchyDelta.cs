using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Models.Synchronization;

/// <summary>
/// The server's changes to the tasks and steps of one list.
/// </summary>
public class TaskHierarchyDelta
{
    public Guid TaskListId { get; set; }

    /// <summary>
    /// Tasks (matched by RemoteId) to add or update, each with its steps.
    /// </summary>
    public List<AccountTask> Tasks { get; set; } = [];
    public List<string> DeletedTaskRemoteIds { get; set; } = [];
    public List<string> DeletedStepRemoteIds { get; set; } = [];

    /// <summary>
    /// Tasks whose Steps are complete: their stored steps not in Steps are removed.
    /// </summary>
    public List<string> AuthoritativeStepParentRemoteIds { get; set; } = [];
    public string TaskDeltaLink { get; set; }
}
