/*
 * Tests the push relay's per-account registration store and its cache of the relay's well-known
 * document. The store keeps each record as a JSON string in a configuration service, here a
 * dictionary, so tests can inspect the stored values directly. The cache fetches the document from
 * a counting fake client and reads time from a manual clock. This lets the tests step time across
 * the one-hour expiry and count fetches, including after a failed one.
 */
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.PushRelay;
using Seldevex.Core.PushRelay;
using Xunit;

namespace Seldevex.Core.Tests;

public class PushRelayTests
{
    private sealed class InMemoryConfiguration : IConfigurationService
    {
        public Dictionary<string, object> Values { get; } = [];
        /// <summary>
        /// A missing key gives the default value; a stored value of another type fails the cast.
        /// </summary>
        public T Get<T>(string key, T defaultValue = default!) => Values.TryGetValue(key, out var value) ? (T)value : defaultValue;
        public void Set(string key, object value) => Values[key] = value;
        public void Remove(string key) => Values.Remove(key);
    }

    /// <summary>
    /// Lets a test move time by setting Now, so cache expiry can be checked without waiting.
    /// </summary>
    private sealed class ManualClock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = new(2026, 1, 1, 12, 0, 0, TimeSpan.Zero);
        public override DateTimeOffset GetUtcNow() => Now;
    }

    private sealed class CountingRelayClient : IPushRelayClient
    {
        public int Calls { get; private set; }
        public bool Fail { get; set; }

        public Task<PushRelayWellKnown> GetWellKnownAsync(CancellationToken cancellationToken = default)
        {
            Calls++;
            // Every call is counted, including failing ones, which the final count of three relies
            // on.
            return Fail ? throw new HttpRequestException("relay down") : Task.FromResult(new PushRelayWellKnown("1", 1, [], null!, [], "topic", "notify", "lifecycle"));
        }

        public Task<PushRelayDeviceEventList> ListDeviceEventsAsync(Guid deviceId, Guid? since, int limit, bool unacked, CancellationToken cancellationToken = default)
            => throw new NotSupportedException();
    }

    [Fact]
    public void Registration_records_survive_a_new_store_and_can_be_marked_and_forgotten()
    {
        var configuration = new InMemoryConfiguration();
        var account = Guid.NewGuid();
        new PushRelayAppManagedRegistrationStore(configuration).Save(account, new AppManagedRegistrationRecord { Provider = "graph", ExternalId = null, ClientState = "s1", Format = 2 });

        // A null ExternalId is left out of the stored JSON, so it reads back as the record's default.
        Assert.DoesNotContain("externalId", (string)Assert.Single(configuration.Values).Value);

        // A second store over the same configuration still finds the record, so the record is read
        // from the configuration and not kept in the first store.
        var store = new PushRelayAppManagedRegistrationStore(configuration);
        store.MarkRenewalDue(account);
        var record = store.Load(account);

        Assert.NotNull(record);
        // ExternalId comes back as an empty string, and RenewalDue is true because of the
        // MarkRenewalDue call.
        Assert.Equal(("graph", "", "s1", 2, true), (record.Provider, record.ExternalId, record.ClientState, record.Format, record.RenewalDue));

        store.Forget(account);
        Assert.Null(store.Load(account));
        Assert.Empty(configuration.Values);
    }

    [Fact]
    public void A_corrupt_record_is_dropped_and_marking_it_writes_nothing()
    {
        var configuration = new InMemoryConfiguration();
        var account = Guid.NewGuid();
        // The key is the prefix plus the account id in hyphenated "D" form, and the stored value
        // is not valid JSON.
        configuration.Set("PushRelay.AppManaged." + account.ToString("D"), "{not json");

        // Marking a record that cannot be parsed removes the stored value and writes nothing in
        // its place.
        new PushRelayAppManagedRegistrationStore(configuration).MarkRenewalDue(account);

        Assert.Empty(configuration.Values);
    }

    [Fact]
    public async Task The_well_known_document_is_fetched_once_an_hour_and_a_failed_fetch_is_retried()
    {
        var client = new CountingRelayClient();
        var clock = new ManualClock();
        var cache = new RelayWellKnownCache(client, clock);

        var first = await cache.GetAsync();
        // At 59 minutes the cached document is still returned, and the client has been called only
        // once.
        clock.Now += TimeSpan.FromMinutes(59);
        Assert.Same(first, await cache.GetAsync());
        Assert.Equal(1, client.Calls);

        // At exactly 60 minutes the entry has expired, so the next call goes to the client, which
        // now throws. The failure is not cached, so the following call fetches again and returns a
        // new instance.
        clock.Now += TimeSpan.FromMinutes(1);
        client.Fail = true;
        await Assert.ThrowsAsync<HttpRequestException>(() => cache.GetAsync());

        client.Fail = false;
        Assert.NotSame(first, await cache.GetAsync());
        Assert.Equal(3, client.Calls);
    }
}
