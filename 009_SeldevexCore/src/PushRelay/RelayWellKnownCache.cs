using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.Core.PushRelay;

/// <summary>
/// A small, short-lived cache over the relay well-known document.
/// </summary>
public sealed class RelayWellKnownCache
{
    private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);

    private readonly IPushRelayClient _client;
    private readonly TimeProvider _timeProvider;
    private readonly SemaphoreSlim _lock = new(1, 1);

    private PushRelayWellKnown? _cached;
    private DateTimeOffset _fetchedAt;

    public RelayWellKnownCache(IPushRelayClient client, TimeProvider? timeProvider = null)
    {
        _client = client;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// Returns a recent well-known document, fetching a new one only once the cached copy has expired.
    /// The lock is held across the fetch so a burst of concurrent callers share one request.
    /// </summary>
    public async Task<PushRelayWellKnown> GetAsync(CancellationToken cancellationToken = default)
    {
        DateTimeOffset now = _timeProvider.GetUtcNow();
        // This fast path skips the semaphore while the copy is younger than Lifetime.
        PushRelayWellKnown? cached = _cached;
        if (cached is not null && (now - _fetchedAt) < Lifetime)
            return cached;

        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Check again under the lock, because another caller may have fetched while this one
            // waited.
            now = _timeProvider.GetUtcNow();
            cached = _cached;
            if (cached is not null && (now - _fetchedAt) < Lifetime)
                return cached;

            // If the fetch throws, the old copy and timestamp stay, the finally block releases the
            // lock, and the next caller tries again.
            PushRelayWellKnown fetched = await _client.GetWellKnownAsync(cancellationToken).ConfigureAwait(false);
            _cached = fetched;
            // The timestamp is taken before the fetch, so a copy fetched at time t expires at t
            // plus one hour, however long the request took.
            _fetchedAt = now;
            return fetched;
        }
        finally
        {
            _lock.Release();
        }
    }
}
