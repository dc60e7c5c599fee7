using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Requests.Tasks;

namespace Seldevex.Core.Synchronizers;

/// <summary>
/// Runs task requests of the local task source: there is no server, so each change is settled in the
/// local store as it was asked for.
/// </summary>
public sealed class LocalTaskSynchronizer
{
    private readonly ITaskService _taskService;

    public LocalTaskSynchronizer(ITaskService taskService)
    {
        _taskService = taskService ?? throw new ArgumentNullException(nameof(taskService));
    }

    public async Task ExecuteRequestsAsync(IReadOnlyList<ITaskActionRequest> requests, CancellationToken cancellationToken = default)
    {
        foreach (var actionRequest in requests ?? [])
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (actionRequest is not TaskActionRequest request)
                throw new NotSupportedException($"Local task request {actionRequest?.GetType().Name} is not supported.");

            switch (request.Operation)
            {
                case TaskSynchronizerOperation.CreateList:
                case TaskSynchronizerOperation.UpdateList:
                case TaskSynchronizerOperation.DeleteList:
                    var list = request.List ?? request.OriginalList
                        ?? throw new InvalidOperationException("The task-list mutation has no list snapshot.");
                    await _taskService.CompleteListMutationAsync(list.Id, list, request.Operation == TaskSynchronizerOperation.DeleteList).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.CreateListGroup:
                case TaskSynchronizerOperation.UpdateListGroup:
                case TaskSynchronizerOperation.DeleteListGroup:
                    var group = request.Group ?? request.OriginalGroup
                        ?? throw new InvalidOperationException("The task-group mutation has no group snapshot.");
                    await _taskService.CompleteTaskListGroupMutationAsync(group.Id, group, request.Operation == TaskSynchronizerOperation.DeleteListGroup).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.MoveTaskList:
                    var placed = request.List ?? await _taskService.GetTaskListAsync(request.TaskListId ?? Guid.Empty).ConfigureAwait(false)
                        ?? throw new InvalidOperationException("The task-list placement mutation has no list snapshot.");
                    await _taskService.CompleteTaskListPlacementMutationAsync(placed.Id, placed).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.CreateTask:
                case TaskSynchronizerOperation.UpdateTask:
                case TaskSynchronizerOperation.DeleteTask:
                    var task = request.Task ?? request.OriginalTask
                        ?? throw new InvalidOperationException("The task mutation has no task snapshot.");
                    await _taskService.CompleteTaskMutationAsync(task.Id, task, request.Operation == TaskSynchronizerOperation.DeleteTask,
                        request.OriginalTask ?? task, request.Operation).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.CreateStep:
                case TaskSynchronizerOperation.UpdateStep:
                case TaskSynchronizerOperation.DeleteStep:
                    var step = request.Step ?? request.OriginalStep
                        ?? throw new InvalidOperationException("The step mutation has no step snapshot.");
                    await _taskService.CompleteStepMutationAsync(step.Id, step, request.Operation == TaskSynchronizerOperation.DeleteStep,
                        request.OriginalStep ?? step, request.Operation).ConfigureAwait(false);
                    break;
                default:
                    throw new NotSupportedException($"Local task operation {request.Operation} is not supported.");
            }
        }
    }
}
