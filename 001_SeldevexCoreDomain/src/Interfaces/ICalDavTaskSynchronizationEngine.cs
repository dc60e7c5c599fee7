/*
 * Contract for CalDAV tasks: SynchronizeAsync runs an account's task synchronization with options
 * and returns a result, and ExecuteRequestsAsync takes that account's task action requests.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Models.Synchronization;

namespace Seldevex.Core.Domain.Interfaces;

public interface ICalDavTaskSynchronizationEngine
{
    Task<TaskSynchronizationResult> SynchronizeAsync(MailAccount account, TaskSynchronizationOptions options, CancellationToken cancellationToken = default);

    Task ExecuteRequestsAsync(MailAccount account, IReadOnlyList<ITaskActionRequest> requests, CancellationToken cancellationToken = default);
}
