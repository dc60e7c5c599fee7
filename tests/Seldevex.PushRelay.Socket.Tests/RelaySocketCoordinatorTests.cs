/*
 * Exercises the coordinator that AddSeldevexRelaySocketClient registers, on top of a relay run by
 * RelayRig. Build puts the test implementations of tokens, client, identity, registration,
 * notification handling, preferences and platform capabilities into the container, optionally adds
 * a socket key store, and then calls the extension. The tests check that the services resolve, and
 * that StartAsync connects only when every precondition holds. They also check that events reach
 * the handler and are acked while IRelayHealth reports each change, that changing the preference
 * stops the socket, and that a revoked bye switches to fallback and asks for a registration sync.
 */
using Microsoft.Extensions.DependencyInjection;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.PushRelay.Socket.Transport;

namespace Seldevex.PushRelay.Socket.Tests;

public sealed class RelaySocketCoordinatorTests
{
    /// <summary>
    /// Every dependency is registered as a singleton instance, so the tests can inspect or change
    /// the same objects the coordinator uses. When withKeyStore is false, IPushRelaySocketKeyStore
    /// is left unregistered. ReplayPageSize 7 lets the test see that the options callback reaches
    /// the resolved options.
    /// </summary>
    private static ServiceProvider Build(RelayRig rig, Preferences preferences, Registration registration,
        NotificationHandler handler, bool pushRelayCapable = true, bool withKeyStore = true)
    {
        var services = new ServiceCollection()
            .AddSingleton<IPushRelayTokenProvider>(rig.Tokens)
            .AddSingleton<IPushRelayClient>(rig.Client)
            .AddSingleton<IPushRelayDeviceIdentityStore>(rig.Identity)
            .AddSingleton<IPushRelayRegistrationService>(registration)
            .AddSingleton<IPushRelayNotificationHandler>(handler)
            .AddSingleton<IPreferencesService>(preferences)
            .AddSingleton<IPlatformCapabilities>(new Capabilities(pushRelayCapable));
        if (withKeyStore) services.AddSingleton<IPushRelaySocketKeyStore>(new SocketKeyStore(rig.Key));

        return services
            .AddSeldevexRelaySocketClient(options => options.ReplayPageSize = 7)
            .BuildServiceProvider();
    }

    [Fact]
    public async Task AddSeldevexRelaySocketClient_resolves_its_services()
    {
        await using var rig = await RelayRig.StartAsync();
        // Built without a key store, and the socket services must still resolve.
        await using var provider = Build(rig, new Preferences(), new Registration(rig.DeviceId), new NotificationHandler(), withKeyStore: false);

        Assert.IsType<SignalRRelayHubConnectionFactory>(provider.GetRequiredService<IRelayHubConnectionFactory>());
        Assert.Equal(7, provider.GetRequiredService<SeldevexRelaySocketOptions>().ReplayPageSize);
        // Both lookups must return the same instance, so the client is a singleton.
        Assert.Same(provider.GetRequiredService<ISeldevexRelaySocketClient>(), provider.GetRequiredService<ISeldevexRelaySocketClient>());
        Assert.IsType<RelaySocketCoordinator>(provider.GetRequiredService<IRelaySocketCoordinator>());
    }

    /// <summary>
    /// Each row after the first turns off one condition: polling instead of relay sync, no
    /// registered device (Registration gets null), or a platform without push relay capability.
    /// Only the first row connects.
    /// </summary>
    [Theory]
    [InlineData(SyncMethod.PushRelay, true, true, true)]
    [InlineData(SyncMethod.Polling, true, true, false)]
    [InlineData(SyncMethod.PushRelay, false, true, false)]
    [InlineData(SyncMethod.PushRelay, true, false, false)]
    public async Task Runs_the_socket_only_for_relay_sync_on_a_registered_device(SyncMethod method, bool registered, bool capable, bool runs)
    {
        await using var rig = await RelayRig.StartAsync();
        await using var provider = Build(rig, new Preferences { SyncMethod = method }, new Registration(registered ? rig.DeviceId : null),
            new NotificationHandler(), capable);
        var coordinator = provider.GetRequiredService<IRelaySocketCoordinator>();

        await coordinator.StartAsync();

        // The client's state, the relay's accepted-connection count and the health view must all
        // agree.
        Assert.Equal(runs, provider.GetRequiredService<ISeldevexRelaySocketClient>().IsConnected);
        Assert.Equal(runs ? 1 : 0, rig.Relay.AcceptedConnections);
        Assert.Equal(runs, ((IRelayHealth)coordinator).IsSocketConnected);
        await coordinator.StopAsync();
    }

    [Fact]
    public async Task Hands_events_to_the_handler_acks_them_and_reports_health()
    {
        await using var rig = await RelayRig.StartAsync();
        var preferences = new Preferences { SyncMethod = SyncMethod.PushRelay };
        var handler = new NotificationHandler();
        await using var provider = Build(rig, preferences, new Registration(rig.DeviceId), handler);
        var coordinator = provider.GetRequiredService<IRelaySocketCoordinator>();
        var health = (IRelayHealth)coordinator;
        var changes = 0;
        // Changed may be raised off the test thread, so the count is kept with Interlocked.
        health.Changed += (_, _) => Interlocked.Increment(ref changes);

        await coordinator.StartAsync();
        await RelayRig.Until(() => health.IsSocketConnected);
        Assert.False(health.IsFallbackActive);
        Assert.NotNull(health.LastChangeUtc);

        var eventId = await rig.Relay.PublishAsync(rig.DeviceId, "pg.message-added.v1", new Dictionary<string, string> { ["cid"] = "a" });
        // The handler must get the published fields unchanged, here cid "a".
        var payload = await handler.Handled.Task.WaitAsync(RelayRig.Wait);
        Assert.Equal("a", payload["cid"]);
        // The ack reaches the relay after the handler runs and is asynchronous, so the test polls
        // for it instead of asserting at once.
        await RelayRig.Until(() => rig.Relay.IsAcked(rig.DeviceId, eventId));

        // Only the preference changes and the coordinator is not called, so the coordinator must
        // notice the change by itself and stop the socket.
        preferences.SyncMethod = SyncMethod.Polling;
        await RelayRig.Until(() => !health.IsSocketConnected);
        Assert.Equal(RelaySocketConnectionState.Stopped, provider.GetRequiredService<ISeldevexRelaySocketClient>().State);
        // A stop caused by the preference records no outage.
        Assert.Equal(RelaySocketOutageKind.None, health.LastOutage);
        // The test expects Changed to fire at least three times over this run.
        Assert.True(changes >= 3);
        await coordinator.StopAsync();
    }

    [Fact]
    public async Task A_revoked_bye_reports_recovery_required_and_asks_for_a_registration_sync()
    {
        await using var rig = await RelayRig.StartAsync();
        var registration = new Registration(rig.DeviceId);
        await using var provider = Build(rig, new Preferences { SyncMethod = SyncMethod.PushRelay }, registration, new NotificationHandler());
        var coordinator = provider.GetRequiredService<IRelaySocketCoordinator>();
        var health = (IRelayHealth)coordinator;
        await coordinator.StartAsync();
        await RelayRig.Until(() => health.IsSocketConnected);

        // A revoked bye, unlike the others, should not reconnect. The coordinator must turn it
        // into RecoveryRequired with fallback active.
        await rig.Relay.SayByeAsync(rig.DeviceId, "revoked");

        await RelayRig.Until(() => health.LastOutage == RelaySocketOutageKind.RecoveryRequired);
        Assert.False(health.IsSocketConnected);
        Assert.True(health.IsFallbackActive);
        // Registration records requests from another thread, so reading its list takes the same
        // lock.
        await RelayRig.Until(() => { lock (registration.Requested) return registration.Requested.Contains(PushRelaySyncReason.DesignatedDeviceUnavailable); });
        await coordinator.StopAsync();
    }
}
