using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Services;

/// <summary>
/// Reads task lists; the application's task service implements it beside ITaskService.
/// </summary>
public interface ITaskQueryService
{
    Task<List<AccountTaskList>> GetTaskListsAsync(Guid accountId);

    Task<AccountTaskList> GetTaskListAsync(Guid taskListId);
}
