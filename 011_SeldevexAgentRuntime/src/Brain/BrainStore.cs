using System.Text.Json;
using Seldevex.Agent.Runtime.Ports;

namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// Reads and writes the serialized brain through the storage port, with
/// debounced writes.
/// </summary>
public sealed class BrainStore
{
    public static readonly TimeSpan Debounce = TimeSpan.FromMilliseconds(400);

    private readonly IAgentBrainStorage _storage;
    private readonly SemaphoreSlim _lock = new(1, 1);
    /// <summary>
    /// Only the latest snapshot is kept; earlier unwritten snapshots are superseded, not queued.
    /// </summary>
    private BrainDocument? _pending;
    private Task? _flush;

    public BrainStore(IAgentBrainStorage storage)
    {
        _storage = storage;
    }

    public async Task<BrainDocument?> LoadAsync(CancellationToken ct)
    {
        var bytes = await _storage.ReadAsync(ct).ConfigureAwait(false);
        // A missing or empty file reads as null, and the caller starts a new document.
        if (bytes is null || bytes.Length == 0) return null;
        try
        {
            return JsonSerializer.Deserialize(bytes, BrainJsonContext.Default.BrainDocument);
        }
        catch (JsonException)
        {
            // Torn write, hand edit, a newer app's file: an empty brain beats a
            // throwing app, and the next save replaces the bad file.
            return null;
        }
    }

    /// <summary>
    /// Writes are debounced: a burst of picks becomes one write ~400ms after
    /// the burst, and whatever is outstanding is written on flush.
    /// </summary>
    public Task SaveAsync(BrainDocument document, CancellationToken ct)
    {
        lock (_lock)
        {
            _pending = document;
            // Only one delayed write is scheduled per burst. Later saves just replace _pending.
            _flush ??= FlushLaterAsync();
        }
        // The returned task completes before anything is written, so callers needing durability
        // must call FlushAsync.
        return Task.CompletedTask;
    }

    public async Task FlushAsync(CancellationToken ct)
    {
        Task? outstanding;
        lock (_lock) outstanding = _flush;
        if (outstanding is not null)
            await outstanding.ConfigureAwait(false);
        // This writes anything saved after the scheduled write took its snapshot. If nothing is
        // pending, it returns without writing.
        await WritePendingAsync(ct).ConfigureAwait(false);
    }

    private async Task FlushLaterAsync()
    {
        await Task.Delay(Debounce).ConfigureAwait(false);
        // The slot is cleared before writing, so a save arriving during the write schedules a new
        // delayed write.
        lock (_lock) _flush = null;
        await WritePendingAsync(CancellationToken.None).ConfigureAwait(false);
    }

    private async Task WritePendingAsync(CancellationToken ct)
    {
        BrainDocument? document = null;

        // The semaphore serializes storage writes, so a flush and a delayed write never write at
        // the same time.
        await _lock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            lock (_lock)
            {
                document = _pending;
                _pending = null;
            }
            if (document is null) return;

            var bytes = JsonSerializer.SerializeToUtf8Bytes(document, BrainJsonContext.Default.BrainDocument);
            await _storage.WriteAsync(bytes, ct).ConfigureAwait(false);
        }
        catch
        {
            // Keep the unwritten snapshot unless a newer one has replaced it, so the next flush writes it.
            if (document is not null)
                lock (_lock) _pending ??= document;
            throw;
        }
        finally
        {
            _lock.Release();
        }
    }
}
