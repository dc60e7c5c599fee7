/*
 * Settles task, step and list requests of the local source directly in the local store through
 * ITaskService, one request at a time and in the given order. Each request is mapped by its
 * operation onto the matching Complete…MutationAsync call, with a delete flag and, for tasks and
 * steps, the original record and the operation. A request of another type or an unknown operation
 * throws and leaves the remaining requests unrun.
 */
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
        // A null request list is treated as empty.
        foreach (var actionRequest in requests ?? [])
        {
            // Cancellation is checked before each request, so requests already settled stay
            // applied when a later one is cancelled.
            cancellationToken.ThrowIfCancellationRequested();
            if (actionRequest is not TaskActionRequest request)
                throw new NotSupportedException($"Local task request {actionRequest?.GetType().Name} is not supported.");

            switch (request.Operation)
            {
                case TaskSynchronizerOperation.CreateList:
                case TaskSynchronizerOperation.UpdateList:
                case TaskSynchronizerOperation.DeleteList:
                    // A delete may carry only the original list, so the current one is used when
                    // present and the original otherwise.
                    var list = request.List ?? request.OriginalList;
                    await _taskService.CompleteListMutationAsync(list.Id, list, request.Operation == TaskSynchronizerOperation.DeleteList).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.CreateTask:
                case TaskSynchronizerOperation.UpdateTask:
                case TaskSynchronizerOperation.DeleteTask:
                    var task = request.Task ?? request.OriginalTask;
                    // When no original task is given, the current task also stands in as the
                    // original.
                    await _taskService.CompleteTaskMutationAsync(task.Id, task, request.Operation == TaskSynchronizerOperation.DeleteTask,
                        request.OriginalTask ?? task, request.Operation).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.CreateStep:
                case TaskSynchronizerOperation.UpdateStep:
                case TaskSynchronizerOperation.DeleteStep:
                    var step = request.Step ?? request.OriginalStep;
                    await _taskService.CompleteStepMutationAsync(step.Id, step, request.Operation == TaskSynchronizerOperation.DeleteStep,
                        request.OriginalStep ?? step, request.Operation).ConfigureAwait(false);
                    break;
                default:
                    throw new NotSupportedException($"Local task operation {request.Operation} is not supported.");
            }
        }
    }
}
