/*
 * Starts an in-process push relay, registers a newly generated device key with it and runs the
 * relay socket client against it. The client goes through four small adapters for tokens, HTTP
 * calls, device identity and the socket key. After the socket starts, the relay publishes one
 * event for the device. The EventReceived handler completes a task that the code awaits, and the
 * event's id is then acknowledged. The identity and key adapters return the same device id and key
 * that were registered.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.PushRelay;
using Seldevex.PushRelay.Socket;
using Seldevex.PushRelay.Socket.Transport;
using Seldevex.Stubs;

namespace Seldevex.Example;

/// <summary>006: the relay socket receives one sealed event from the stand-in relay and acks it.</summary>
internal static class Part006
{
    public static async Task RunAsync()
    {
        await using var relay = await PushRelayServer.StartAsync();
        var deviceId = Guid.NewGuid();
        var key = PushRelaySocketDeviceKeys.Generate();
        relay.RegisterDevice(deviceId, key.PublicKeySpkiBase64);

        var tokens = new Tokens(relay);
        // Declared after the relay, the socket is disposed first when the method ends, so it
        // closes before the relay server stops.
        await using var socket = new SeldevexRelaySocketClient(tokens, new RelayClient(relay.BaseUri), new Identity(deviceId),
            new SignalRRelayHubConnectionFactory(), new KeyStore(key));
        // RunContinuationsAsynchronously keeps the awaiting code below from running inline inside
        // the socket's event callback. TrySetResult ignores any event after the first instead of
        // throwing.
        var received = new TaskCompletionSource<RelaySocketEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
        socket.EventReceived += (_, e) => received.TrySetResult(e);

        // The handler is subscribed before the socket starts, so no event delivered after start
        // can be missed.
        var start = await socket.StartAsync();
        Console.WriteLine($"006 relay socket at {relay.BaseUri}: {start.Outcome}, hello at {start.Hello?.ServerTime:O}");

        await relay.PublishAsync(deviceId, "pg.message-added.v1", new Dictionary<string, string> { ["cid"] = "example-account" });
        // WaitAsync throws a TimeoutException if no event arrives within 15 seconds.
        var relayEvent = await received.Task.WaitAsync(TimeSpan.FromSeconds(15));
        var acked = await socket.AckAsync([relayEvent.EventId]);
        Console.WriteLine($"006 event {relayEvent.Kind} for {relayEvent.ClientAccountId}, encrypted={relayEvent.Encrypted}, acked={acked}");
    }

    /// <summary>
    /// Keeps one relay-issued token until Invalidate clears it; the next GetTokenAsync then asks
    /// the relay for a new one.
    /// </summary>
    private sealed class Tokens(PushRelayServer relay) : IPushRelayTokenProvider
    {
        private string? _token;

        /// <summary>
        /// The expiry is stamped an hour from each call, not from when the cached token was issued.
        /// </summary>
        public Task<PushRelayAccessToken> GetTokenAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(new PushRelayAccessToken(_token ??= relay.IssueToken(), DateTimeOffset.UtcNow.AddHours(1), relay.BaseUri, null));

        public void Invalidate() => _token = null;
    }

    private sealed class RelayClient(Uri baseUri) : IPushRelayClient
    {
        /// <summary>
        /// One static HttpClient serves all calls of this adapter.
        /// </summary>
        private static readonly HttpClient Http = new();

        /// <summary>
        /// The leading slash is trimmed because a relative path starting with "/" resolves from the
        /// host root and would drop any path in baseUri.
        /// </summary>
        public async Task<PushRelayWellKnown> GetWellKnownAsync(CancellationToken cancellationToken = default)
            => (await Http.GetFromJsonAsync<PushRelayWellKnown>(new Uri(baseUri, PushRelayServer.WellKnownPath.TrimStart('/')), JsonSerializerOptions.Web, cancellationToken))!;

        // The example's device starts with an empty backlog, so there is nothing to replay.
        public Task<PushRelayDeviceEventList> ListDeviceEventsAsync(Guid deviceId, Guid? since, int limit, bool unacked, CancellationToken cancellationToken = default)
            => Task.FromResult(new PushRelayDeviceEventList([], since, false, false, PushRelayServer.RetentionHours));
    }

    private sealed class Identity(Guid deviceId) : IPushRelayDeviceIdentityStore
    {
        /// <summary>
        /// Every load returns the registered device id, stamped with the current UTC time.
        /// </summary>
        public Task<PushRelayDeviceIdentity?> LoadAsync(CancellationToken cancellationToken = default)
            => Task.FromResult<PushRelayDeviceIdentity?>(new PushRelayDeviceIdentity(deviceId, null, PushRelayPlatforms.Windows, DateTime.UtcNow));
    }

    private sealed class KeyStore(PushRelaySocketDeviceKey key) : IPushRelaySocketKeyStore
    {
        /// <summary>
        /// Returns the key whose public part was registered with the relay, so events sealed for
        /// that key can be opened.
        /// </summary>
        public Task<PushRelaySocketDeviceKey> GetOrCreateAsync(CancellationToken cancellationToken = default) => Task.FromResult(key);
    }
}
