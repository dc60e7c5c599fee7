/*
 * Drives SeldevexRelaySocketClient against a relay run by RelayRig. It covers connecting and
 * reading the hello, decrypting and acking live events, replaying the unacked backlog in pages,
 * reacting to bye reasons, redialling once after a 401, and not dialling without a registered
 * device or socket key. The client raises its events off the test thread. The tests therefore
 * collect them into task completion sources or lists guarded by a lock, and wait with
 * RelayRig.Wait or RelayRig.Until.
 */
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.PushRelay.Socket.Tests;

public sealed class SeldevexRelaySocketClientTests
{
    [Fact]
    public async Task Connects_gets_hello_decrypts_an_event_and_acks_it()
    {
        await using var rig = await RelayRig.StartAsync();
        await using var socket = rig.CreateSocket();
        // RunContinuationsAsynchronously keeps the test's continuation from running inline inside
        // the client's event callback.
        var received = new TaskCompletionSource<RelaySocketEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
        socket.EventReceived += (_, e) => received.TrySetResult(e);

        var result = await socket.StartAsync();
        Assert.Equal(RelaySocketStartOutcome.Connected, result.Outcome);
        Assert.NotNull(result.Hello);
        Assert.Equal(RelaySocketConnectionState.Connected, socket.State);

        var eventId = await rig.Relay.PublishAsync(rig.DeviceId, "pg.message-added.v1", new Dictionary<string, string> { ["cid"] = "account-1" });
        var relayEvent = await received.Task.WaitAsync(RelayRig.Wait);

        // Live events arrive encrypted and unreplayed. The decrypted cid field comes out as
        // ClientAccountId.
        Assert.True(relayEvent.Encrypted);
        Assert.False(relayEvent.Replayed);
        Assert.Equal(eventId.ToString("D"), relayEvent.EventId);
        Assert.Equal("pg.message-added.v1", relayEvent.Kind);
        Assert.Equal("account-1", relayEvent.ClientAccountId);

        // AckAsync returns how many ids the relay newly acknowledged: 1 the first time and 0 for a
        // repeat, so acking twice is harmless.
        Assert.Equal(1, await socket.AckAsync([relayEvent.EventId]));
        Assert.True(rig.Relay.IsAcked(rig.DeviceId, eventId));
        Assert.Equal(0, await socket.AckAsync([relayEvent.EventId]));
    }

    [Fact]
    public async Task Ack_refuses_what_is_no_event_id_and_needs_a_connection()
    {
        await using var rig = await RelayRig.StartAsync();
        await using var socket = rig.CreateSocket();

        // Each id must be a GUID and not the empty GUID. An empty batch and a batch of 501 ids are
        // also refused, so a batch holds 1 to 500 ids.
        foreach (var id in new[] { "not-a-guid", "00000000-0000-0000-0000-000000000000" })
        {
            await Assert.ThrowsAsync<ArgumentException>(() => socket.AckAsync([id]));
        }

        await Assert.ThrowsAsync<ArgumentException>(() => socket.AckAsync([]));
        await Assert.ThrowsAsync<ArgumentException>(() => socket.AckAsync(Enumerable.Range(0, 501).Select(_ => Guid.NewGuid().ToString("D")).ToArray()));
        // A valid id on an unstarted socket throws InvalidOperationException. The earlier calls
        // had no connection either but threw ArgumentException, so arguments are checked before
        // the connection.
        await Assert.ThrowsAsync<InvalidOperationException>(() => socket.AckAsync([Guid.NewGuid().ToString("D")]));
    }

    [Fact]
    public async Task The_unacked_backlog_is_replayed_page_by_page_on_connect()
    {
        await using var rig = await RelayRig.StartAsync();
        var first = await rig.Relay.PublishAsync(rig.DeviceId, "pg.message-added.v1", new Dictionary<string, string>());
        var second = await rig.Relay.PublishAsync(rig.DeviceId, "pg.folder-changed.v1", new Dictionary<string, string>());
        var third = await rig.Relay.PublishAsync(rig.DeviceId, "pg.message-added.v1", new Dictionary<string, string>());

        // With page size 2 and three backlog events, replay needs two pages (2 + 1), and the order
        // of publication must hold across the page boundary.
        await using var socket = rig.CreateSocket(new SeldevexRelaySocketOptions { ReplayPageSize = 2 });
        var replayed = new List<RelaySocketEvent>();
        var all = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        socket.EventReceived += (_, e) =>
        {
            lock (replayed)
            {
                replayed.Add(e);
                if (replayed.Count == 3) all.TrySetResult();
            }
        };

        var result = await socket.StartAsync();
        Assert.Equal(3, result.Hello!.UnackedEvents);
        await all.Task.WaitAsync(RelayRig.Wait);

        Assert.Equal([first, second, third], replayed.Select(e => Guid.Parse(e.EventId)));
        // Replayed backlog events are marked Replayed and arrive unencrypted, unlike live ones.
        Assert.All(replayed, e => Assert.True(e.Replayed && !e.Encrypted));
        Assert.Equal("pg.folder-changed.v1", replayed[1].Kind);
    }

    /// <summary>
    /// Only "revoked" stops the client. "restart" and "replaced" map to their own reasons, and the
    /// unknown "gone" falls back to ConnectionLost. The raw bye text is kept in ByeReason either
    /// way.
    /// </summary>
    [Theory]
    [InlineData("revoked", RelaySocketDisconnectReason.Revoked, false)]
    [InlineData("restart", RelaySocketDisconnectReason.RelayRestarting, true)]
    [InlineData("replaced", RelaySocketDisconnectReason.Replaced, true)]
    [InlineData("gone", RelaySocketDisconnectReason.ConnectionLost, true)]
    public async Task Bye_stops_or_reconnects_by_its_reason(string bye, RelaySocketDisconnectReason reason, bool reconnects)
    {
        await using var rig = await RelayRig.StartAsync();
        // Short reconnect delays and restart spread let a reconnect happen within the wait.
        await using var socket = rig.CreateSocket(new SeldevexRelaySocketOptions
        {
            ReconnectDelays = [TimeSpan.FromMilliseconds(50)],
            RestartSpread = TimeSpan.FromMilliseconds(50),
        });
        var disconnected = new TaskCompletionSource<RelaySocketDisconnection>(TaskCreationOptions.RunContinuationsAsynchronously);
        var connections = 0;
        socket.Disconnected += (_, d) => disconnected.TrySetResult(d);
        socket.Connected += (_, _) => Interlocked.Increment(ref connections);
        Assert.True((await socket.StartAsync()).IsConnected);

        await rig.Relay.SayByeAsync(rig.DeviceId, bye);
        var disconnection = await disconnected.Task.WaitAsync(RelayRig.Wait);

        Assert.Equal(reason, disconnection.Reason);
        Assert.Equal(reconnects, disconnection.WillReconnect);
        Assert.Equal(bye, disconnection.ByeReason);
        if (reconnects)
        {
            // A reconnect shows as a second Connected event and a second accepted connection on
            // the relay.
            await RelayRig.Until(() => Volatile.Read(ref connections) == 2 && socket.IsConnected);
            Assert.Equal(2, rig.Relay.AcceptedConnections);
        }
        else
        {
            await RelayRig.Until(() => socket.State == RelaySocketConnectionState.Stopped);
            Assert.Equal(1, rig.Relay.AcceptedConnections);
        }
    }

    /// <summary>
    /// Row one: the first dial is refused, the token is invalidated once, and the redial connects.
    /// Row two: the redial is refused too, and there is no third try, so two refusals end in
    /// AuthInvalid. Row three: a revoked device is refused once, with no invalidation and no
    /// redial, and the reason is DeviceRevoked.
    /// </summary>
    [Theory]
    [InlineData(1, false, RelaySocketStartOutcome.Connected, 1, 1, null)]
    [InlineData(int.MaxValue, false, RelaySocketStartOutcome.Refused, 2, 1, PushRelayAuthReasons.AuthInvalid)]
    [InlineData(0, true, RelaySocketStartOutcome.Refused, 1, 0, PushRelayAuthReasons.DeviceRevoked)]
    public async Task A_401_is_redialled_once_with_a_fresh_token(int staleTokens, bool revoked, RelaySocketStartOutcome outcome,
        int refusedDials, int invalidations, string? reason)
    {
        await using var rig = await RelayRig.StartAsync(staleTokens);
        if (revoked) rig.Relay.RevokeDevice(rig.DeviceId);
        await using var socket = rig.CreateSocket();

        var result = await socket.StartAsync();

        Assert.Equal(outcome, result.Outcome);
        Assert.Equal(reason, result.Problem?.Reason);
        Assert.Equal(refusedDials, rig.Relay.RefusedDials);
        Assert.Equal(invalidations, rig.Tokens.Invalidations);
    }

    [Fact]
    public async Task Start_without_a_registered_device_or_socket_key_does_not_dial()
    {
        await using var rig = await RelayRig.StartAsync();
        // One client gets an identity store with no device, and the other gets no socket key
        // store. Both must report why they cannot start before any dial, so the relay sees no
        // connection or refusal.
        await using var unregistered = new SeldevexRelaySocketClient(rig.Tokens, rig.Client, new DeviceIdentityStore(null), new Transport.SignalRRelayHubConnectionFactory());
        await using var keyless = new SeldevexRelaySocketClient(rig.Tokens, rig.Client, rig.Identity, new Transport.SignalRRelayHubConnectionFactory());

        Assert.Equal(RelaySocketStartOutcome.DeviceNotRegistered, (await unregistered.StartAsync()).Outcome);
        Assert.Equal(RelaySocketStartOutcome.SocketKeyMissing, (await keyless.StartAsync()).Outcome);
        Assert.Equal(0, rig.Relay.AcceptedConnections + rig.Relay.RefusedDials);
    }
}
