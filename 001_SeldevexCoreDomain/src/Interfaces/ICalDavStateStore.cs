/*
 * Stores CalDAV state per account behind an async get and update contract. The in-process
 * implementation creates an empty state on first use and runs updates while holding a lock on that
 * account's state object.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Core.Domain.Interfaces;

public interface ICalDavStateStore
{
    Task<CalDavAccountState> GetAsync(Guid accountId, CancellationToken cancellationToken = default);

    Task UpdateAsync(Guid accountId, Action<CalDavAccountState> update, CancellationToken cancellationToken = default);
}

/// <summary>
/// Keeps the CalDAV account state in memory for the life of the process.
/// </summary>
public sealed class TransientCalDavStateStore : ICalDavStateStore
{
    /// <summary>
    /// There is one state per account id, and nothing removes entries, so each state lasts for the
    /// life of the process.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, CalDavAccountState> _states = new();

    /// <summary>
    /// GetAsync returns the stored instance itself, not a copy.
    /// </summary>
    public Task<CalDavAccountState> GetAsync(Guid accountId, CancellationToken cancellationToken = default)
        => Task.FromResult(_states.GetOrAdd(accountId, _ => new CalDavAccountState()));

    public Task UpdateAsync(Guid accountId, Action<CalDavAccountState> update, CancellationToken cancellationToken = default)
    {
        var state = _states.GetOrAdd(accountId, _ => new CalDavAccountState());
        // Locking the state makes one account's updates run one at a time, while other accounts
        // are not blocked.
        lock (state)
        {
            update(state);
        }

        return Task.CompletedTask;
    }
}
