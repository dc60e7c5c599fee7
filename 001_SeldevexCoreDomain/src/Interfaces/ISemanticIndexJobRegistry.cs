/*
 * Tracks background semantic-index jobs keyed by account id, letting callers start a worker, check
 * it, and cancel one or all.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevex.Core.Domain.Interfaces;

public interface ISemanticIndexJobRegistry
{
    bool TryStart(Guid accountId, Func<CancellationToken, Task> worker, out Task task);

    bool IsRunning(Guid accountId);

    Task CancelAndWaitAsync(Guid accountId);

    Task CancelAllAndWaitAsync();
}
