/*
 * Task-mode synchronizer that reports its capabilities, runs a synchronization from options, and
 * executes a list of task action requests, both paths returning a TaskSynchronizationResult.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Synchronization;

namespace Seldevex.Core.Domain.Interfaces;

public interface ITaskSynchronizer : IModeSynchronizer
{
    TaskSynchronizerCapabilities Capabilities { get; }

    Task<TaskSynchronizationResult> SynchronizeAsync(
        TaskSynchronizationOptions options,
        CancellationToken cancellationToken = default);

    Task<TaskSynchronizationResult> ExecuteRequestsAsync(
        IReadOnlyList<ITaskActionRequest> requests,
        CancellationToken cancellationToken = default);
}
