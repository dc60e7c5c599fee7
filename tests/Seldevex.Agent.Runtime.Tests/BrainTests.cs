/*
 * Exercises remembering, finding and forgetting entries over in-memory storage, then three more
 * layers: merging two copies of the document by change time, encrypting it under a
 * password-derived key, and syncing it through an in-memory server that refuses stale revisions.
 * Each test builds its own storage and transport from the in-memory ports, so tests share no
 * state. The sync tests follow a fixed order: load the brain, enable sync with a password, then
 * flush or check. The transport's hooks stand in for another device writing, or for an edit racing
 * an upload.
 */
using System.Security.Cryptography;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;

namespace Seldevex.Agent.Runtime.Tests;

public class BrainTests
{
    /// <summary>
    /// Creates a brain over the given storage and loads it before returning, so every test works on
    /// a loaded brain. Passing the same storage again lets a second brain read what the first one
    /// flushed.
    /// </summary>
    private static async Task<AgentBrain> LoadedAsync(InMemoryBrainStorage storage)
    {
        var brain = new AgentBrain(storage);
        await brain.LoadAsync(CancellationToken.None);
        return brain;
    }

    [Fact]
    public async Task Remember_find_and_forget()
    {
        var brain = await LoadedAsync(new InMemoryBrainStorage());
        var anna = BrainSubject.Contact("Anna@Example.com", "Anna");

        var first = await brain.RememberAsync(BrainEntryKind.PersonRelation, anna, "sister", BrainSource.Stated, "Anna is my sister", CancellationToken.None);
        var again = await brain.RememberAsync(BrainEntryKind.PersonRelation, BrainSubject.Contact("anna@example.com", "Anna"), "Sister", BrainSource.Stated, "my sister Anna", CancellationToken.None);

        // The second call differs in address case, value case and phrasing. The test still expects
        // the same entry back, with both phrasings kept in SaidAs, so a repeat merges into the
        // existing entry instead of adding a duplicate.
        Assert.Equal(first.Id, again.Id);
        Assert.Equal(["Anna is my sister", "my sister Anna"], again.SaidAs);
        Assert.Single(brain.Find(BrainEntryKind.PersonRelation, "SISTER"));
        // The subject is found by a key made of a kind prefix and the lowercased address.
        Assert.Single(brain.FindBySubject("contact:anna@example.com"));

        // After forgetting, Find and Entries no longer show the entry, but Export still carries it
        // as a non-live record, which the merge test below relies on.
        await brain.ForgetAsync(first.Id, CancellationToken.None);
        Assert.Empty(brain.Find(BrainEntryKind.PersonRelation));
        Assert.Empty(brain.Entries);
        Assert.False(brain.Export().Entries.Single().IsLive);
    }

    [Fact]
    public async Task Picks_groups_and_declines_are_found()
    {
        var brain = await LoadedAsync(new InMemoryBrainStorage());
        // A pick is stored under both the words and the item kind, so the same words asked with
        // the Account kind find nothing.
        await brain.RememberAsync(BrainEntryKind.Pick, BrainSubject.Words("anna", ItemKind.Contact), "Contact::anna@example.com", BrainSource.Pick, null, CancellationToken.None);
        await brain.UpdateGroupAsync("team", ["a", "b"], [], null, CancellationToken.None);
        // Members are added and removed on one group entry: a and b, then add c and remove a,
        // which is expected to leave b and c in a single entry.
        await brain.UpdateGroupAsync("team", ["c"], ["a"], null, CancellationToken.None);
        await brain.RememberAsync(BrainEntryKind.Declined, BrainSubject.Words("sig"), "sig", BrainSource.Pick, null, CancellationToken.None);

        Assert.Equal("Contact::anna@example.com", brain.FindPick("anna", ItemKind.Contact)!.Value);
        Assert.Null(brain.FindPick("anna", ItemKind.Account));
        Assert.Equal(["b", "c"], brain.Find(BrainEntryKind.Group).Single().Members);
        // A decline matches only its exact value, so any other value is reported as not declined.
        Assert.True(brain.IsDeclined("sig"));
        Assert.False(brain.IsDeclined("other"));
    }

    [Fact]
    public async Task Store_writes_on_flush_and_reads_back()
    {
        var storage = new InMemoryBrainStorage();
        var brain = await LoadedAsync(storage);
        await brain.RememberAsync(BrainEntryKind.AccountNickname, BrainSubject.Account(Guid.NewGuid()), "work", BrainSource.Stated, "my work mail", CancellationToken.None);
        // Remembering alone does not write to storage; only FlushAsync does, so Document stays
        // null until then.
        Assert.Null(storage.Document);

        await brain.FlushAsync(CancellationToken.None);
        Assert.NotNull(storage.Document);

        var reloaded = await LoadedAsync(storage);
        var entry = Assert.Single(reloaded.Entries);
        Assert.Equal("work", entry.Value);
        // The device id is saved with the document, so a reloaded brain keeps the same one.
        Assert.Equal(brain.DeviceId, reloaded.DeviceId);

        // An unreadable file starts a fresh brain instead of failing.
        await storage.WriteAsync("{ not json"u8.ToArray(), CancellationToken.None);
        Assert.Null(await new BrainStore(storage).LoadAsync(CancellationToken.None));
    }

    /// <summary>
    /// Builds a Preference entry about the self subject whose created and changed times are equal;
    /// passing a deleted time makes it a non-live record.
    /// </summary>
    private static BrainEntry Entry(string id, string value, DateTimeOffset changed, DateTimeOffset? deleted = null) => new()
    {
        Id = id, Kind = BrainEntryKind.Preference, Subject = BrainSubject.Self(), Value = value,
        CreatedAt = changed, ChangedAt = changed, DeletedAt = deleted,
    };

    [Fact]
    public void Merge_keeps_the_newest_change_of_each_entry()
    {
        var now = new DateTimeOffset(2026, 12, 18, 10, 0, 0, TimeSpan.Zero);
        var local = new BrainDocument { DeviceId = "here", Entries = [Entry("1", "tone=formal", now.AddHours(-2)), Entry("2", "language=en", now.AddHours(-1))] };
        var remote = new BrainDocument
        {
            V = 2, DeviceId = "there",
            Entries = [Entry("1", "tone=friendly", now.AddHours(-1)), Entry("2", "language=de", now.AddHours(-3)),
                       Entry("3", "signoff=none", now.AddHours(-1), now.AddHours(-1)), Entry("4", "old", now.AddDays(-100), now.AddDays(-100))],
        };

        // Entry 1 is newer remotely (1h ago against 2h), so friendly wins. Entry 2 is newer
        // locally (1h against 3h), so en stays. Entry 3 is a recent deletion kept as a non-live
        // record. Entry 4, deleted 100 days before now, is expected to be dropped entirely.
        var merged = BrainMerge.Merge(local, remote, now);

        // The merged copy keeps the local device id but takes V 2 from the remote copy.
        Assert.Equal("here", merged.DeviceId);
        Assert.Equal(2, merged.V);
        Assert.Equal(["tone=friendly", "language=en", "signoff=none"], merged.Entries.Select(e => e.Value));
        Assert.False(merged.Entries[2].IsLive);
        // Merge must not change its inputs: the local copy's first entry still holds its old
        // value.
        Assert.Equal("tone=formal", local.Entries[0].Value);
    }
}

public class BrainCryptoTests
{
    /// <summary>
    /// Key parameters built from small fixed numbers plus 16 fresh random bytes, so each test run
    /// gets distinct parameters.
    /// </summary>
    private static BrainKeyParameters Cheap() => new(1024, 1, 1, RandomNumberGenerator.GetBytes(16));

    [Fact]
    public void Round_trip_and_wrong_password_refused()
    {
        var parameters = Cheap();
        var document = new BrainDocument { DeviceId = "d1", Entries = [new BrainEntry { Id = "e1", Kind = BrainEntryKind.Default, Value = "calendar=x" }] };
        var key = BrainCrypto.DeriveKey("correct horse", parameters);

        var blob = new BrainCrypto(parameters).Encrypt(document, key);

        // The blob is recognisable on its own, is flagged compressed and repeats the key
        // parameters in its header. The key can then be derived again from the password and the
        // header alone, as the next line does.
        Assert.True(BrainCrypto.IsBrainBlob(blob));
        var header = BrainCrypto.ReadHeader(blob);
        Assert.True(header.IsCompressed);
        Assert.True(header.Parameters.SameAs(parameters));
        var back = new BrainCrypto(parameters).Decrypt(blob, BrainCrypto.DeriveKey("correct horse", header.Parameters));
        Assert.Equal("calendar=x", back!.Entries.Single().Value);

        // A key derived from a different password is refused with a key-mismatch exception.
        Assert.Throws<BrainKeyMismatchException>(() => BrainCrypto.DecryptBlob(blob, BrainCrypto.DeriveKey("wrong horse", header.Parameters)));

        // Changing the header byte at IterationsOffset is expected to fail the same way, even with
        // the original key.
        blob[BrainCrypto.IterationsOffset]++;
        Assert.Throws<BrainKeyMismatchException>(() => BrainCrypto.DecryptBlob(blob, key));
        // A ten-byte array is rejected as an invalid blob, an exception distinct from the mismatch
        // one.
        Assert.Throws<BrainBlobInvalidException>(() => BrainCrypto.ReadHeader(new byte[10]));
    }
}

public class BrainSyncTests
{
    [Fact]
    public async Task Enable_flush_and_a_revision_conflict_merged_and_retried()
    {
        var storage = new InMemoryBrainStorage();
        var transport = new InMemoryTransport();
        var brain = new AgentBrain(storage);
        await brain.LoadAsync(CancellationToken.None);
        await brain.RememberAsync(BrainEntryKind.Preference, BrainSubject.Self(), "tone=formal", BrainSource.Stated, null, CancellationToken.None);
        await using var sync = new BrainSync(brain, storage, transport);

        // Enabling against an empty server is expected to upload the current entries as revision
        // 1. It also stores the key as a secret under KeySecretName, which later flushes use
        // without a password.
        await sync.EnableAsync("open sesame", CancellationToken.None);

        Assert.True(sync.IsEnabled);
        Assert.Equal("1", sync.Status.LastKnownRevision);
        Assert.False(sync.Status.Dirty);
        var key = storage.ReadSecret(BrainSync.KeySecretName)!;
        var parameters = BrainCrypto.ReadHeader(transport.Blob!.Bytes).Parameters;
        Assert.Equal("tone=formal", BrainCrypto.DecryptBlob(transport.Blob.Bytes, key).Entries.Single().Value);

        // Another device writes in between: the server moves to revision 2.
        var theirs = BrainCrypto.DecryptBlob(transport.Blob.Bytes, key);
        theirs.Entries.Add(new BrainEntry { Id = "remote-1", Kind = BrainEntryKind.Preference, Subject = BrainSubject.Self(), Value = "signoff=none", ChangedAt = DateTimeOffset.UtcNow });
        // The server now holds revision 2, encrypted with the same key and parameters, while the
        // sync still has revision 1 as its last known revision.
        transport.Blob = new BrainBlob(new BrainCrypto(parameters).Encrypt(theirs, key), "2");

        await brain.RememberAsync(BrainEntryKind.Preference, BrainSubject.Self(), "length=short", BrainSource.Stated, null, CancellationToken.None);
        Assert.True(sync.Status.Dirty);
        // The upload names revision 1 and hits one conflict. It is expected to merge revision 2
        // and retry, landing at revision 3, with the remote entry also merged into the local
        // brain.
        await sync.FlushAsync(CancellationToken.None);

        Assert.Equal(1, transport.Conflicts);
        Assert.Equal("3", sync.Status.LastKnownRevision);
        Assert.False(sync.Status.Dirty);
        Assert.Equal(BrainSyncProblem.None, sync.Status.Problem);
        var server = BrainCrypto.DecryptBlob(transport.Blob.Bytes, key).Entries.Select(e => e.Value).Order();
        Assert.Equal(["length=short", "signoff=none", "tone=formal"], server);
        Assert.Contains(brain.Entries, e => e.Value == "signoff=none");

        // An edit made while the upload is in flight stays to be synced.
        transport.OnUpload = () => brain.RememberAsync(BrainEntryKind.Preference, BrainSubject.Self(), "signoff=kind", BrainSource.Stated, null, CancellationToken.None).GetAwaiter().GetResult();
        await brain.RememberAsync(BrainEntryKind.Preference, BrainSubject.Self(), "length=long", BrainSource.Stated, null, CancellationToken.None);
        await sync.FlushAsync(CancellationToken.None);
        // The edit made during the upload is newer than what was sent, so the status stays dirty
        // after the flush.
        Assert.True(sync.Status.Dirty);
    }

    [Fact]
    public async Task A_server_copy_under_another_password_is_not_merged()
    {
        var transport = new InMemoryTransport();
        var first = new AgentBrain(new InMemoryBrainStorage());
        await first.LoadAsync(CancellationToken.None);
        var firstStorage = new InMemoryBrainStorage();
        // The first sync is disposed right after enabling; only its upload under password one
        // remains on the server.
        await using (var one = new BrainSync(first, firstStorage, transport))
            await one.EnableAsync("password one", CancellationToken.None);

        var storage = new InMemoryBrainStorage();
        var second = new AgentBrain(storage);
        await second.LoadAsync(CancellationToken.None);
        await using var two = new BrainSync(second, storage, transport);
        await two.EnableAsync("password two", CancellationToken.None);

        // The second device cannot open revision 1 with its own key. It reports WrongPassword and
        // leaves the server copy at revision 1.
        Assert.Equal(BrainSyncProblem.WrongPassword, two.Status.Problem);
        Assert.Equal("1", transport.Blob!.Revision);
    }

    [Fact]
    public async Task Two_devices_with_the_same_password_keep_opening_each_others_copy()
    {
        var transport = new InMemoryTransport();
        var firstStorage = new InMemoryBrainStorage();
        var first = new AgentBrain(firstStorage);
        await first.LoadAsync(CancellationToken.None);
        await using var one = new BrainSync(first, firstStorage, transport);
        await one.EnableAsync("pw", CancellationToken.None);

        var secondStorage = new InMemoryBrainStorage();
        var second = new AgentBrain(secondStorage);
        await second.LoadAsync(CancellationToken.None);
        await second.RememberAsync(BrainEntryKind.Preference, BrainSubject.Self(), "tone=formal", BrainSource.Stated, null, CancellationToken.None);
        await using var two = new BrainSync(second, secondStorage, transport);
        // The second enable sees no revision once, as if a write raced its check. It still ends up
        // merged with the first copy and uploaded as revision 2.
        transport.HideRevisionOnce = true;
        await two.EnableAsync("pw", CancellationToken.None);
        Assert.Equal("2", transport.Blob!.Revision);

        // Each device picks up the other's entries through CheckAsync, so both keep opening the
        // blob after the other has rewritten it.
        await one.CheckAsync(CancellationToken.None);
        Assert.Equal(BrainSyncProblem.None, one.Status.Problem);
        Assert.Contains(first.Entries, e => e.Value == "tone=formal");

        await first.RememberAsync(BrainEntryKind.Preference, BrainSubject.Self(), "length=short", BrainSource.Stated, null, CancellationToken.None);
        await one.FlushAsync(CancellationToken.None);
        await two.CheckAsync(CancellationToken.None);
        Assert.Equal(BrainSyncProblem.None, two.Status.Problem);
        Assert.Contains(second.Entries, e => e.Value == "length=short");
    }
}
