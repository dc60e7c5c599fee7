using System.Text.Json;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;

namespace Seldevex.Agent.Runtime.Brain;

public interface IAgentBrain
{
    IReadOnlyList<BrainEntry> Entries { get; }
    event EventHandler Changed;
    /// <summary>Live entries of a kind, optionally narrowed to a value.</summary>
    IReadOnlyList<BrainEntry> Find(BrainEntryKind kind, string? value = null);

    /// Every live entry recorded ABOUT a subject.
    IReadOnlyList<BrainEntry> FindBySubject(string subjectKey);

    /// <summary>A Pick for these spoken words (and kind, when known).</summary>
    BrainEntry? FindPick(string foldedWords, ItemKind? kind);

    /// True while a "no" for this exact build is still remembered (30 days).
    bool IsDeclined(string signature);

    /// What the user prefers about a subject.
    IReadOnlyList<BrainEntry> PreferencesFor(string subjectKey);
    /// Remember (or re-confirm) an entry.
    Task<BrainEntry> RememberAsync(BrainEntryKind kind, BrainSubject subject, string value, BrainSource source, string? saidAs, CancellationToken ct);

    /// Same kind + value under any other subject is tombstoned.
    Task ReplaceAsync(BrainEntryKind kind, string value, BrainSubject keep, CancellationToken ct);
    Task ForgetAsync(string entryId, CancellationToken ct);
    Task ForgetWhereAsync(Func<BrainEntry, bool> predicate, CancellationToken ct);
    Task ForgetAllAsync(CancellationToken ct);
    /// <summary>
    /// Add/remove members of a group concept, rewriting it as one entry
    /// (tombstone + new).
    /// </summary>
    Task UpdateGroupAsync(string concept, IReadOnlyList<string> add, IReadOnlyList<string> remove, string? saidAs, CancellationToken ct);
    BrainDocument Export();
    Task ImportAsync(BrainDocument document, CancellationToken ct);
    string ExportJson();
    Task LoadAsync(CancellationToken ct);
    Task FlushAsync(CancellationToken ct);
}

/// <summary>
/// Entries are never removed on forget. They are tombstoned so a merge with another device can
/// carry the deletion, and Prune drops them after retention.
/// </summary>
public sealed class AgentBrain : IAgentBrain
{
    // Live entries beyond this are auto-forgotten (oldest first) at prune.
    public const int MaxLiveEntries = 500;
    public static readonly TimeSpan TombstoneRetention = TimeSpan.FromDays(90);
    public const int MaxPicks = 200;
    public static readonly TimeSpan DeclineRetention = TimeSpan.FromDays(30);

    private readonly BrainStore _store;
    private readonly object _gate = new();
    private BrainDocument _document = new();
    private bool _loaded;

    public AgentBrain(IAgentBrainStorage storage, TimeProvider? time = null)
    {
        _store = new BrainStore(storage);
        Time = time ?? TimeProvider.System;
    }

    public TimeProvider Time { get; }

    public event EventHandler? Changed;

    // ── load / save ────────────────────────────────────────────────

    public async Task LoadAsync(CancellationToken ct)
    {
        var document = await _store.LoadAsync(ct).ConfigureAwait(false);
        lock (_gate)
        {
            // A missing or unreadable file starts a fresh document with its own device id.
            // Tombstones and writes stamp this id.
            _document = document ?? new BrainDocument { DeviceId = Guid.NewGuid().ToString("N") };
            if (string.IsNullOrEmpty(_document.DeviceId))
                _document.DeviceId = Guid.NewGuid().ToString("N");
            // Saves before this point only raise Changed. Writing an unloaded, empty document
            // would overwrite the stored file.
            _loaded = true;
            Prune();
        }
    }

    public Task FlushAsync(CancellationToken ct) => _store.FlushAsync(ct);

    public IReadOnlyList<BrainEntry> Entries
    {
        get
        {
            // This returns a copied list, newest change first, so callers can enumerate it outside
            // the lock.
            lock (_gate) return _document.Entries.Where(e => e.IsLive).OrderByDescending(e => e.ChangedAt).ToList();
        }
    }

    public string DeviceId { get { lock (_gate) return _document.DeviceId; } }

    // ── reads ──────────────────────────────────────────────────────

    public IReadOnlyList<BrainEntry> Find(BrainEntryKind kind, string? value = null)
    {
        lock (_gate)
        {
            return _document.Entries
                .Where(e => e.IsLive && e.Kind == kind
                    && (value is null || string.Equals(e.Value, value, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }
    }

    public IReadOnlyList<BrainEntry> FindBySubject(string subjectKey)
    {
        lock (_gate) return _document.Entries.Where(e => e.IsLive && e.Subject.Key == subjectKey).ToList();
    }

    public BrainEntry? FindPick(string foldedWords, ItemKind? kind)
    {
        if (foldedWords.Length == 0) return null;
        lock (_gate)
        {
            // This compares Text exactly (case-sensitive), so callers must pass the same folded
            // form that was stored.
            return _document.Entries.FirstOrDefault(e =>
                e.IsLive
                && e.Kind == BrainEntryKind.Pick
                && e.Subject.Text == foldedWords
                && (kind is null || e.Subject.ItemKind == kind.ToString()));
        }
    }

    public bool IsDeclined(string signature)
    {
        // The age check here and the expiry in Prune both use CreatedAt. Re-remembering a decline
        // updates ChangedAt but does not extend its 30 days.
        lock (_gate)
            return _document.Entries.Any(e => e.IsLive
                && e.Kind == BrainEntryKind.Declined
                && e.Value == signature
                && e.CreatedAt > Time.GetUtcNow() - DeclineRetention);
    }

    public IReadOnlyList<BrainEntry> PreferencesFor(string subjectKey)
        => FindBySubject(subjectKey).Where(e => e.Kind == BrainEntryKind.Preference).ToList();

    // ── writes ─────────────────────────────────────────────────────

    /// <summary>
    /// Remember (or re-confirm) an entry. An existing entry with the same kind +
    /// value + subject keeps its id and is revived; new ids are ULIDs.
    /// </summary>
    public async Task<BrainEntry> RememberAsync(BrainEntryKind kind, BrainSubject subject, string value, BrainSource source, string? saidAs, CancellationToken ct)
    {
        BrainEntry entry;
        string subjectKey;
        lock (_gate)
        {
            var now = Time.GetUtcNow();
            subjectKey = subject.Key;
            // The match ignores IsLive, so a tombstoned entry with the same kind, subject and
            // value is revived under its old id. A merge then sees it as the same entry, and the
            // newer ChangedAt wins.
            var existing = _document.Entries.FirstOrDefault(e =>
                e.Kind == kind && e.Subject.Key == subjectKey
                && string.Equals(e.Value, value, StringComparison.OrdinalIgnoreCase));

            entry = existing ?? new BrainEntry { Id = Ulid.NewUlid(now), Kind = kind, CreatedAt = now };
            // This covers a matched entry whose Id was empty, for example one read from a file
            // without ids.
            if (entry.Id.Length == 0) entry.Id = Ulid.NewUlid(now);
            if (!_document.Entries.Contains(entry)) _document.Entries.Add(entry);

            entry.Subject = subject.Clone();
            entry.Value = value;
            entry.Source = source;
            // ChangedAt decides both merge wins and prune order, so every revive moves the entry
            // to newest.
            entry.ChangedAt = now;
            if (!entry.IsLive || entry.Kind == BrainEntryKind.Declined && now - entry.CreatedAt > DeclineRetention) entry.CreatedAt = now;
            entry.DeletedAt = null;
            entry.DeviceId = _document.DeviceId;
            // Only the 8 most recent phrasings are kept. The oldest goes first, and repeats in any
            // letter case are not added twice.
            if (!string.IsNullOrWhiteSpace(saidAs) && !entry.SaidAs.Contains(saidAs, StringComparer.OrdinalIgnoreCase))
                entry.SaidAs.Add(saidAs);
            if (entry.SaidAs.Count > 8)
                entry.SaidAs.RemoveAt(0);

            Prune();
        }
        // SaveAsync runs outside the lock because it awaits; it takes its own snapshot.
        await SaveAsync(ct).ConfigureAwait(false);
        return entry;
    }

    /// <summary>
    /// Same kind + value under any OTHER subject is tombstoned, so only the
    /// kept subject holds it.
    /// </summary>
    public async Task ReplaceAsync(BrainEntryKind kind, string value, BrainSubject keep, CancellationToken ct)
    {
        lock (_gate)
        {
            var keepKey = keep.Key;
            foreach (var entry in _document.Entries.Where(e =>
                         e.IsLive && e.Kind == kind
                         && string.Equals(e.Value, value, StringComparison.OrdinalIgnoreCase)
                         && e.Subject.Key != keepKey))
            {
                Tombstone(entry);
            }
        }
        await SaveAsync(ct).ConfigureAwait(false);
    }

    public async Task ForgetAsync(string entryId, CancellationToken ct)
    {
        lock (_gate)
        {
            var entry = _document.Entries.FirstOrDefault(e => e.Id == entryId);
            if (entry is not null)
                Tombstone(entry);
        }
        await SaveAsync(ct).ConfigureAwait(false);
    }

    public async Task ForgetWhereAsync(Func<BrainEntry, bool> predicate, CancellationToken ct)
    {
        lock (_gate)
        {
            // ToList materialises the matches before tombstoning, so the predicate sees a stable
            // set.
            foreach (var entry in _document.Entries.Where(e => e.IsLive && predicate(e)).ToList())
                Tombstone(entry);
        }
        await SaveAsync(ct).ConfigureAwait(false);
    }

    public async Task ForgetAllAsync(CancellationToken ct)
    {
        lock (_gate)
        {
            foreach (var entry in _document.Entries.Where(e => e.IsLive).ToList())
                Tombstone(entry);
        }
        await SaveAsync(ct).ConfigureAwait(false);
    }

    public async Task UpdateGroupAsync(string concept, IReadOnlyList<string> add, IReadOnlyList<string> remove, string? saidAs, CancellationToken ct)
    {
        // The members are read in one locked call and written in later ones. Two concurrent
        // updates of the same group can each start from the same old member list.
        var existing = Find(BrainEntryKind.Group).FirstOrDefault(g => string.Equals(g.Subject.Text, concept, StringComparison.OrdinalIgnoreCase));
        var members = (existing?.Members ?? []).ToList();
        foreach (var m in add)
            if (!members.Contains(m, StringComparer.OrdinalIgnoreCase)) members.Add(m);
        // Removal runs after adding, so a name in both lists ends up removed.
        members.RemoveAll(m => remove.Contains(m, StringComparer.OrdinalIgnoreCase));

        // The old entry is tombstoned rather than edited. Its replacement has a new value, so
        // RememberAsync creates a separate entry. For example, "a;b" plus "c" gives a tombstone
        // for "a;b" and a live "a;b;c".
        if (existing is not null)
            await ForgetAsync(existing.Id, ct).ConfigureAwait(false);

        // An emptied group stays forgotten; it is not remembered again.
        if (members.Count > 0)
            await RememberAsync(BrainEntryKind.Group, BrainSubject.Concept(concept), string.Join(';', members), BrainSource.Stated, saidAs, ct).ConfigureAwait(false);
    }

    public BrainDocument Export()
    {
        lock (_gate)
            return new BrainDocument { V = _document.V, DeviceId = _document.DeviceId, Entries = _document.Entries.Select(e => e.Clone()).ToList() };
    }

    public async Task ImportAsync(BrainDocument document, CancellationToken ct)
    {
        lock (_gate)
        {
            // The merge returns a new document, which replaces the old one whole under the lock.
            _document = BrainMerge.Merge(_document, document, Time.GetUtcNow());
            Prune();
        }
        await SaveAsync(ct).ConfigureAwait(false);
    }

    public string ExportJson() => JsonSerializer.Serialize(Export(), BrainJsonContext.Default.BrainDocument);

    private void Tombstone(BrainEntry entry)
    {
        entry.DeletedAt = Time.GetUtcNow();
        // Setting ChangedAt to the deletion time lets the tombstone win a merge against an older
        // live copy.
        entry.ChangedAt = entry.DeletedAt.Value;
        entry.DeviceId = _document.DeviceId;
    }

    /// <summary>
    /// Runs at load, after every write, and on import: drops long-dead
    /// tombstones, expires old declines, and trims the lists the prompt can't
    /// use anyway. Nothing ever grows without bound.
    /// </summary>
    private void Prune()
    {
        var now = Time.GetUtcNow();
        // Only tombstones older than 90 days are physically removed. Live entries are never
        // removed here.
        _document.Entries.RemoveAll(e => e.DeletedAt is { } d && now - d > TombstoneRetention);
        // This runs before the caps, so expired declines do not count toward the 500 live entries.
        foreach (var expired in _document.Entries.Where(e => e.IsLive && e.Kind == BrainEntryKind.Declined && now - e.CreatedAt > DeclineRetention).ToList())
            Tombstone(expired);

        // Oldest picks go first. With 205 live picks, the 5 with the earliest ChangedAt are
        // tombstoned.
        var picks = _document.Entries.Where(e => e.IsLive && e.Kind == BrainEntryKind.Pick).OrderBy(e => e.ChangedAt).ToList();
        foreach (var old in picks.Take(Math.Max(0, picks.Count - MaxPicks)))
            Tombstone(old);

        // This cap covers every kind, picks included, and is counted after the pick trim.
        var live = _document.Entries.Where(e => e.IsLive).OrderBy(e => e.ChangedAt).ToList();
        foreach (var old in live.Take(Math.Max(0, live.Count - MaxLiveEntries)))
            Tombstone(old);
    }

    private async Task SaveAsync(CancellationToken ct)
    {
        BrainDocument snapshot;
        lock (_gate) snapshot = Export();
        if (_loaded)
            await _store.SaveAsync(snapshot, ct).ConfigureAwait(false);
        // Changed is raised even when nothing was written because the brain is not loaded yet.
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
