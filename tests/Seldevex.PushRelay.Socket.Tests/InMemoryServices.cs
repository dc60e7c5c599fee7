/*
 * Test doubles for the push relay socket client: a token provider and HTTP client that talk to a
 * PushRelayServer, fixed device identity and key stores, preferences, capabilities, a registration
 * service that records sync requests, and a notification handler exposing the first payload as a
 * task. RelayRig starts the server, registers one device with a newly generated key and wires
 * these pieces so CreateSocket returns a SeldevexRelaySocketClient. Until polls a condition for up
 * to Wait.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.PushRelay;
using Seldevex.PushRelay.Socket;
using Seldevex.PushRelay.Socket.Transport;
using Seldevex.Stubs;

namespace Seldevex.PushRelay.Socket.Tests;

/// <summary>Bearer tokens from the stand-in relay; the first <c>stale</c> ones are refused by it.</summary>
internal sealed class TestTokens(PushRelayServer relay, int stale = 0) : IPushRelayTokenProvider
{
    /// <summary>
    /// Token handed out until Invalidate clears it; locking on this keeps issuing, clearing and
    /// Invalidations consistent across threads.
    /// </summary>
    private string? _current;
    public int Invalidations;

    public Task<PushRelayAccessToken> GetTokenAsync(CancellationToken cancellationToken = default)
    {
        lock (this)
        {
            // While stale is above zero a new token is the literal "stale" and the count drops; it
            // is reused until Invalidate. With stale = 2 the client must invalidate twice before
            // relay.IssueToken is called.
            _current ??= stale-- > 0 ? "stale" : relay.IssueToken();
            return Task.FromResult(new PushRelayAccessToken(_current, DateTimeOffset.UtcNow.AddHours(1), relay.BaseUri, null));
        }
    }

    public void Invalidate()
    {
        lock (this)
        {
            // Counted so tests can check how often the client dropped its token.
            Invalidations++;
            _current = null;
        }
    }
}

/// <summary>The application's relay HTTP client, reduced to the two reads the socket makes.</summary>
internal sealed class HttpRelayClient(Uri baseUri, IPushRelayTokenProvider tokens) : IPushRelayClient
{
    /// <summary>
    /// One static HttpClient serves every instance; the base URI and bearer token are set per
    /// request.
    /// </summary>
    private static readonly HttpClient Http = new();

    public async Task<PushRelayWellKnown> GetWellKnownAsync(CancellationToken cancellationToken = default)
        => (await Http.GetFromJsonAsync<PushRelayWellKnown>(new Uri(baseUri, PushRelayServer.WellKnownPath.TrimStart('/')), JsonSerializerOptions.Web, cancellationToken))!;

    public async Task<PushRelayDeviceEventList> ListDeviceEventsAsync(Guid deviceId, Guid? since, int limit, bool unacked, CancellationToken cancellationToken = default)
    {
        // With limit 50, unacked true and a cursor this yields
        // v1/devices/{id}/events?limit=50&unacked=True&since={cursor}; bool interpolates as True
        // or False.
        var query = $"v1/devices/{deviceId}/events?limit={limit}&unacked={unacked}" + (since is { } cursor ? $"&since={cursor}" : "");
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(baseUri, query));
        // A token is requested on every call, so an Invalidate takes effect on the next request.
        request.Headers.Authorization = new("Bearer", (await tokens.GetTokenAsync(cancellationToken)).Token);
        using var response = await Http.SendAsync(request, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            throw new PushRelayApiException(RelaySocketProblemReader.Parse(
                await response.Content.ReadAsStringAsync(cancellationToken), (int)response.StatusCode, response.Headers.RetryAfter));
        }

        return (await response.Content.ReadFromJsonAsync<PushRelayDeviceEventList>(JsonSerializerOptions.Web, cancellationToken))!;
    }
}

/// <summary>
/// Returns the identity given to the constructor, which may be null.
/// </summary>
internal sealed class DeviceIdentityStore(PushRelayDeviceIdentity? identity) : IPushRelayDeviceIdentityStore
{
    public Task<PushRelayDeviceIdentity?> LoadAsync(CancellationToken cancellationToken = default) => Task.FromResult(identity);
}

internal sealed class SocketKeyStore(PushRelaySocketDeviceKey key) : IPushRelaySocketKeyStore
{
    public Task<PushRelaySocketDeviceKey> GetOrCreateAsync(CancellationToken cancellationToken = default) => Task.FromResult(key);
}

internal sealed class Preferences : IPreferencesService
{
    private SyncMethod _syncMethod;

    /// <summary>
    /// Setting raises PreferenceChanged with the property name, even when the value is unchanged.
    /// </summary>
    public SyncMethod SyncMethod
    {
        get => _syncMethod;
        set
        {
            _syncMethod = value;
            PreferenceChanged?.Invoke(this, nameof(SyncMethod));
        }
    }

    public event EventHandler<string>? PreferenceChanged;

    // The application's other preferences, which the relay socket does not read.
    public bool AreNewMailNotificationsEnabled { get; set; }
    public bool AreQuietHoursEnabled { get; set; }
    public bool AreCalendarRemindersEnabled { get; set; }
    public bool AreTaskRemindersEnabled { get; set; }
    public bool IsVoiceAutoConfirmEnabled { get; set; }
    public bool IsWorkingHoursEnabled => false;
    public TimeSpan WorkingHourStart => TimeSpan.FromHours(9);
    public TimeSpan WorkingHourEnd => TimeSpan.FromHours(17);
    public string AiDefaultTranslationLanguageCode => "en";
    public Guid? DefaultNewEventCalendarId => null;
    public Guid? LastUsedTaskListId => null;
    public NewItemDestinationBehavior ContactCreationBehavior => default;
    public Guid? LastUsedContactAddressBookId => null;
    public Guid? SpecificContactAddressBookId => null;
}

internal sealed class Capabilities(bool pushRelay) : IPlatformCapabilities
{
    public bool PushRelay => pushRelay;
    public bool OAuthLoopbackRedirect => true;
}

internal sealed class Registration(Guid? deviceId) : IPushRelayRegistrationService
{
    /// <summary>
    /// Adds lock on the list itself; a test reading it concurrently can take the same lock.
    /// </summary>
    public List<PushRelaySyncReason> Requested { get; } = [];

    public PushRelayRegistrationSnapshot Snapshot { get; } =
        PushRelayRegistrationSnapshot.Initial(PushRelayAvailability.Available, false, true) with { DeviceId = deviceId };

    public event EventHandler<PushRelayRegistrationSnapshot>? SnapshotChanged;

    public void RequestSync(PushRelaySyncReason reason)
    {
        lock (Requested) Requested.Add(reason);
    }
}

internal sealed class NotificationHandler : IPushRelayNotificationHandler
{
    /// <summary>
    /// RunContinuationsAsynchronously keeps awaiting test code from running inline inside
    /// HandleAsync. TrySetResult keeps only the first payload; later ones are dropped but still
    /// reported as Handled.
    /// </summary>
    public TaskCompletionSource<IReadOnlyDictionary<string, string>> Handled { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<PushRelayNotificationOutcome> HandleAsync(IReadOnlyDictionary<string, string> payload, CancellationToken cancellationToken = default)
    {
        Handled.TrySetResult(payload);
        return Task.FromResult(PushRelayNotificationOutcome.Handled);
    }
}

/// <summary>A stand-in relay with one registered device and the socket client's collaborators.</summary>
internal sealed class RelayRig : IAsyncDisposable
{
    private RelayRig(PushRelayServer relay, int staleTokens)
    {
        Relay = relay;
        Tokens = new TestTokens(relay, staleTokens);
        Client = new HttpRelayClient(relay.BaseUri, Tokens);
        // Property initializers for DeviceId and Key run before this body, so the device is
        // registered with the same key CreateSocket passes through SocketKeyStore.
        relay.RegisterDevice(DeviceId, Key.PublicKeySpkiBase64);
    }

    public static TimeSpan Wait { get; } = TimeSpan.FromSeconds(15);

    public PushRelayServer Relay { get; }
    public Guid DeviceId { get; } = Guid.NewGuid();
    public PushRelaySocketDeviceKey Key { get; } = PushRelaySocketDeviceKeys.Generate();
    public TestTokens Tokens { get; }
    public HttpRelayClient Client { get; }
    /// <summary>
    /// A new store on each read, with the registration time taken at that moment.
    /// </summary>
    public DeviceIdentityStore Identity => new(new PushRelayDeviceIdentity(DeviceId, null, PushRelayPlatforms.Windows, DateTime.UtcNow));

    public static async Task<RelayRig> StartAsync(int staleTokens = 0) => new(await PushRelayServer.StartAsync(), staleTokens);

    public SeldevexRelaySocketClient CreateSocket(SeldevexRelaySocketOptions? options = null)
        => new(Tokens, Client, Identity, new SignalRRelayHubConnectionFactory(), new SocketKeyStore(Key), options);

    /// <summary>
    /// Checks every 25 ms and throws TimeoutException once Wait has passed.
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow + Wait;
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The condition did not come true in time.");
            await Task.Delay(25);
        }
    }

    /// <summary>
    /// Disposing the rig disposes only the relay.
    /// </summary>
    public ValueTask DisposeAsync() => Relay.DisposeAsync();
}
