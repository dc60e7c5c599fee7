// Stand-in for the push relay service, which cannot be had here. It is a small ASP.NET Core relay
// listening on 127.0.0.1 only, for the tests and the example: the SignalR socket hub (hello, events
// sealed with RelaySocketPayloadCipher's relay-side methods, ack, bye) and the HTTP endpoints that
// the application's relay client reads (well-known document with the socket keys, device events).
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Seldevex.Core.Domain.Models.PushRelay;
using Seldevex.PushRelay.Socket;

namespace Seldevex.Stubs;

/// <summary>A running stand-in relay. Dispose it to stop it.</summary>
public sealed class PushRelayServer : IAsyncDisposable
{
    public const string SocketPath = "/v1/socket";
    public const string WellKnownPath = "/.well-known/push-relay";
    public const int RetentionHours = 72;

    private readonly WebApplication _app;
    private readonly RelayState _state;

    private PushRelayServer(WebApplication app, RelayState state, Uri baseUri)
    {
        _app = app;
        _state = state;
        BaseUri = baseUri;
    }

    /// <summary>The relay's base address, ending in a slash.</summary>
    public Uri BaseUri { get; }

    /// <summary>Socket dials refused with 401.</summary>
    public int RefusedDials => Volatile.Read(ref _state.RefusedDials);

    /// <summary>Socket connections accepted.</summary>
    public int AcceptedConnections => Volatile.Read(ref _state.AcceptedConnections);

    /// <summary>Starts a relay on a free port of 127.0.0.1.</summary>
    public static async Task<PushRelayServer> StartAsync(CancellationToken cancellationToken = default)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        builder.Services.AddSignalR();
        builder.Services.AddSingleton<RelayState>();

        var app = builder.Build();
        var state = app.Services.GetRequiredService<RelayState>();

        // Bearer token and device header checks for the hub (negotiate and the socket itself).
        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments(SocketPath) || context.Request.Path.StartsWithSegments("/v1/devices"))
            {
                var refusal = state.Authorize(context);
                if (refusal is not null)
                {
                    if (context.Request.Path.StartsWithSegments(SocketPath)) Interlocked.Increment(ref state.RefusedDials);
                    context.Response.StatusCode = refusal.Status;
                    context.Response.ContentType = "application/problem+json";
                    await context.Response.WriteAsync(JsonSerializer.Serialize(refusal, JsonSerializerOptions.Web));
                    return;
                }
            }

            await next(context);
        });

        app.MapGet(WellKnownPath, () => Results.Json(state.WellKnown(), JsonSerializerOptions.Web));
        app.MapGet("/v1/devices/{deviceId:guid}/events", (Guid deviceId, Guid? since, int? limit, bool? unacked)
            => Results.Json(state.ListEvents(deviceId, since, limit ?? 100, unacked ?? false), JsonSerializerOptions.Web));
        app.MapHub<RelaySocketHub>(SocketPath);

        await app.StartAsync(cancellationToken).ConfigureAwait(false);

        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new PushRelayServer(app, state, new Uri(address.TrimEnd('/') + "/"));
    }

    /// <summary>Issues a bearer token the relay accepts.</summary>
    public string IssueToken()
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        _state.Tokens[token] = true;
        return token;
    }

    /// <summary>Registers a device, with the base64 SPKI socket key its events are sealed to (or none).</summary>
    public void RegisterDevice(Guid deviceId, string? socketPublicKeySpki)
        => _state.Devices[deviceId] = new RelayDevice(deviceId, socketPublicKeySpki);

    /// <summary>Marks a device revoked: its dials are refused with 401 device_revoked.</summary>
    public void RevokeDevice(Guid deviceId) => _state.Devices[deviceId].Revoked = true;

    /// <summary>Stores an event for the device and sends it over the device's socket when connected.</summary>
    public Task<Guid> PublishAsync(Guid deviceId, string kind, IReadOnlyDictionary<string, string> payload)
        => _state.PublishAsync(_app.Services.GetRequiredService<IHubContext<RelaySocketHub>>(), deviceId, kind, payload);

    /// <summary>Sends <c>bye</c> with the reason to the device's socket, then closes it.</summary>
    public Task SayByeAsync(Guid deviceId, string reason)
        => _state.SayByeAsync(_app.Services.GetRequiredService<IHubContext<RelaySocketHub>>(), deviceId, reason);

    /// <summary>True once the device acknowledged the event.</summary>
    public bool IsAcked(Guid deviceId, Guid eventId)
        => _state.Devices[deviceId].Events.Any(e => e.Id == eventId && e.AckedAt is not null);

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync().ConfigureAwait(false);
        await _app.DisposeAsync().ConfigureAwait(false);
    }
}

internal sealed class RelayDevice(Guid id, string? socketPublicKeySpki)
{
    public Guid Id { get; } = id;
    public string? SocketPublicKeySpki { get; } = socketPublicKeySpki;
    public volatile bool Revoked;
    public List<StoredEvent> Events { get; } = [];
    public HubCallerContext? Connection;
}

internal sealed class StoredEvent(Guid id, string kind, Dictionary<string, string> payload, DateTimeOffset sentAt)
{
    public Guid Id { get; } = id;
    public string Kind { get; } = kind;
    public Dictionary<string, string> Payload { get; } = payload;
    public DateTimeOffset SentAt { get; } = sentAt;
    public DateTimeOffset? AckedAt { get; set; }
}

internal sealed class RelayState : IDisposable
{
    private readonly ECDiffieHellman _relayKey = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
    private readonly string _kid = "relay-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();

    public ConcurrentDictionary<string, bool> Tokens { get; } = new(StringComparer.Ordinal);
    public ConcurrentDictionary<Guid, RelayDevice> Devices { get; } = new();
    public int RefusedDials;
    public int AcceptedConnections;

    public PushRelayWellKnown WellKnown()
    {
        var point = _relayKey.ExportParameters(false).Q;
        var key = new PushRelaySocketKey(_kid, "EC", "P-256", Base64Url.EncodeToString(point.X), Base64Url.EncodeToString(point.Y));
        return new PushRelayWellKnown("stand-in", 1, [], new PushRelayMinAppVersion("0", "0", "0"), [], "", "", "",
            Socket: new PushRelaySocketInfo(PushRelayServer.SocketPath, [PushRelayPlatforms.Windows, PushRelayPlatforms.MacOS], [key]));
    }

    /// <summary>Null when the request carries a known bearer token and, for the socket, a known live device.</summary>
    public PushRelayProblem? Authorize(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.Ordinal) ? header["Bearer ".Length..] : context.Request.Query["access_token"].ToString();
        if (string.IsNullOrEmpty(token) || !Tokens.ContainsKey(token))
        {
            return new PushRelayProblem(PushRelayErrorCodes.Unauthorized, 401, "Unauthorized", Reason: PushRelayAuthReasons.AuthInvalid);
        }

        if (!context.Request.Path.StartsWithSegments(PushRelayServer.SocketPath)) return null;

        if (!Guid.TryParse(context.Request.Headers[RelayDeviceHeaders.Device], out var deviceId) || !Devices.TryGetValue(deviceId, out var device))
        {
            return new PushRelayProblem(PushRelayErrorCodes.Unauthorized, 401, "Unknown device", Reason: PushRelayAuthReasons.DeviceIdRequired);
        }

        if (device.Revoked)
        {
            return new PushRelayProblem(PushRelayErrorCodes.Unauthorized, 401, "Device revoked", Reason: PushRelayAuthReasons.DeviceRevoked);
        }

        context.Items[typeof(RelayDevice)] = device;
        return null;
    }

    public PushRelayDeviceEventList ListEvents(Guid deviceId, Guid? since, int limit, bool unacked)
    {
        if (!Devices.TryGetValue(deviceId, out var device)) return new PushRelayDeviceEventList([], null, false, false, PushRelayServer.RetentionHours);

        lock (device.Events)
        {
            var start = 0;
            var sinceFound = false;
            if (since is { } cursor)
            {
                var index = device.Events.FindIndex(e => e.Id == cursor);
                sinceFound = index >= 0;
                start = index + 1;
            }

            var remaining = device.Events.Skip(start).Where(e => !unacked || e.AckedAt is null).ToList();
            var page = remaining.Take(limit).ToList();
            var events = page.Select(e => new PushRelayDeviceEvent(e.Id, e.Kind, new Dictionary<string, string>(e.Payload), e.SentAt, e.AckedAt)).ToList();
            return new PushRelayDeviceEventList(events, page.Count > 0 ? page[^1].Id : since, remaining.Count > page.Count, sinceFound, PushRelayServer.RetentionHours);
        }
    }

    public int UnackedCount(RelayDevice device)
    {
        lock (device.Events) return device.Events.Count(e => e.AckedAt is null);
    }

    public int Ack(RelayDevice device, IEnumerable<string> eventIds)
    {
        var acked = 0;
        lock (device.Events)
        {
            foreach (var id in eventIds)
            {
                var stored = Guid.TryParse(id, out var eventId) ? device.Events.Find(e => e.Id == eventId) : null;
                if (stored is { AckedAt: null })
                {
                    stored.AckedAt = DateTimeOffset.UtcNow;
                    acked++;
                }
            }
        }

        return acked;
    }

    public async Task<Guid> PublishAsync(IHubContext<RelaySocketHub> hub, Guid deviceId, string kind, IReadOnlyDictionary<string, string> payload)
    {
        var device = Devices[deviceId];
        var eventId = Guid.NewGuid();
        var message = new Dictionary<string, string>(payload, StringComparer.Ordinal)
        {
            [PushRelayPayloadKeys.Kind] = kind,
            [PushRelayPayloadKeys.EventId] = eventId.ToString("D"),
        };

        lock (device.Events) device.Events.Add(new StoredEvent(eventId, kind, message, DateTimeOffset.UtcNow));

        if (device.Connection is { } connection)
        {
            await hub.Clients.Client(connection.ConnectionId).SendAsync("event", Seal(device, message)).ConfigureAwait(false);
        }

        return eventId;
    }

    public async Task SayByeAsync(IHubContext<RelaySocketHub> hub, Guid deviceId, string reason)
    {
        if (Devices[deviceId].Connection is not { } connection) return;

        await hub.Clients.Client(connection.ConnectionId).SendAsync("bye", reason).ConfigureAwait(false);
        // Give the frame time to leave before the socket is closed under it.
        await Task.Delay(200).ConfigureAwait(false);
        connection.Abort();
    }

    /// <summary>Seals the message to the device's socket key; devices without one get it as is.</summary>
    private Dictionary<string, string> Seal(RelayDevice device, Dictionary<string, string> message)
    {
        if (device.SocketPublicKeySpki is null) return message;

        var key = RelaySocketPayloadCipher.DeriveRelayKey(_relayKey.ExportPkcs8PrivateKey(), _kid, device.SocketPublicKeySpki, device.Id);
        try
        {
            return RelaySocketPayloadCipher.Encrypt(key, _kid, JsonSerializer.Serialize(message), message[PushRelayPayloadKeys.EventId]);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }
    }

    public void Dispose() => _relayKey.Dispose();
}

/// <summary>The relay socket hub: hello on connect, ack from the device.</summary>
internal sealed class RelaySocketHub(RelayState state) : Hub
{
    private RelayDevice Device => (RelayDevice)Context.GetHttpContext()!.Items[typeof(RelayDevice)]!;

    public override async Task OnConnectedAsync()
    {
        var device = Device;
        device.Connection = Context;
        Interlocked.Increment(ref state.AcceptedConnections);

        await Clients.Caller.SendAsync("hello", new RelaySocketHello(DateTimeOffset.UtcNow, state.UnackedCount(device), PushRelayServer.RetentionHours));
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        var device = Device;
        if (ReferenceEquals(device.Connection, Context)) device.Connection = null;
        return Task.CompletedTask;
    }

    public int Ack(string[] eventIds) => state.Ack(Device, eventIds);
}
