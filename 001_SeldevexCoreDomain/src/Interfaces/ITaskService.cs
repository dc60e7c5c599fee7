using Seldevex.Core.Domain.Entities.Shared;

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
}
