using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Synchronization;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// The application's local task store.
/// </summary>
public interface ITaskService
{
    Task<List<AccountTaskList>> GetTaskListsAsync();

    Task<List<AccountTaskList>> GetTaskListsAsync(Guid accountId);

    Task<AccountTaskList> GetTaskListAsync(Guid taskListId);

    Task<List<AccountTask>> GetTasksAsync(Guid accountId);

    Task<AccountTask> GetTaskAsync(Guid taskId);

    // Used by 002 (CalDavTaskSynchronizationEngine):
    Task<List<AccountTask>> GetTasksAsync(Guid accountId, Guid listId, TaskViewKind view = TaskViewKind.AllTasks);

    /// <summary>
    /// Makes the account's stored lists of the source match the delta: adds and updates its lists and, with ReconcileLists, removes the others.
    /// </summary>
    Task ApplyTaskTopologyDeltaAsync(TaskTopologyDelta delta);

    /// <summary>
    /// Stores the server's tasks and steps of one list, removes the deleted ones and keeps the list's task delta link.
    /// </summary>
    Task ApplyTaskHierarchyDeltaAsync(TaskHierarchyDelta delta);

    Task ApplyRemoteTaskListMetadataAsync(Guid taskListId, Guid? groupId, string colorHex);

    /// <summary>
    /// Stores the collection's change token (ListDeltaLink) of the list.
    /// </summary>
    Task CommitTaskListDeltaLinkAsync(Guid taskListId, string deltaLink);

    Task UpsertRemoteTaskListAsync(AccountTaskList list);

    /// <summary>
    /// Settles a pending list change with the list as the server took it (or removes it).
    /// </summary>
    Task CompleteListMutationAsync(Guid taskListId, AccountTaskList list, bool isDeleted = false);

    Task CompleteTaskListGroupMutationAsync(Guid groupId, AccountTaskListGroup group, bool isDeleted);

    Task CompleteTaskListPlacementMutationAsync(Guid taskListId, AccountTaskList list);

    Task CompleteTaskMutationAsync(Guid taskId, AccountTask task, bool isDeleted, AccountTask originalTask, TaskSynchronizerOperation operation);

    Task CompleteStepMutationAsync(Guid stepId, AccountTaskStep step, bool completeNow, AccountTaskStep originalStep, TaskSynchronizerOperation operation);
}
