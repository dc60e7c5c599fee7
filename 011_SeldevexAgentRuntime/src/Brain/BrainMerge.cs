namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// Merges the device-local brain with a remote copy of it.
/// Pure: no IO, no clock of its own — the current time is passed in.
///
/// Entries collate on Id; when both sides hold the same Id, the one with the
/// newer ChangedAt wins.
/// </summary>
public static class BrainMerge
{
    public static BrainDocument Merge(BrainDocument local, BrainDocument remote, DateTimeOffset now)
    {
        // The result keeps the local device id and the higher schema version.
        var result = new BrainDocument
        {
            V = Math.Max(local.V, remote.V),
            DeviceId = local.DeviceId,
            Entries = local.Entries.Select(e => e.Clone()).ToList(),
        };

        // This dictionary assumes ids are unique in the local list. A duplicate id makes
        // ToDictionary throw.
        var byId = result.Entries.ToDictionary(e => e.Id, StringComparer.Ordinal);
        foreach (var byIdRemote in remote.Entries)
        {
            if (byId.TryGetValue(byIdRemote.Id, out var existing))
            {
                // The newer change wins.
                if (byIdRemote.ChangedAt > existing.ChangedAt)
                {
                    // The replacement goes in the same slot, so the remote copy keeps the local
                    // entry's position.
                    var slot = result.Entries.IndexOf(existing);
                    result.Entries[slot] = byIdRemote.Clone();
                    byId[byIdRemote.Id] = result.Entries[slot];
                }
                continue;
            }

            // A tombstone unknown locally and already past retention would only
            // be pruned again; it is not folded in.
            if (!byIdRemote.IsLive && now - byIdRemote.ChangedAt > AgentBrain.TombstoneRetention)
                continue;

            var clone = byIdRemote.Clone();
            result.Entries.Add(clone);
            byId[clone.Id] = clone;
        }

        return result;
    }
}
