using System;
using System.Collections.Generic;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// SocketPublicKey defaults to null, so callers may leave it out.
/// </summary>
public sealed record PushRelayUpdateDeviceRequest(
    string PushToken,
    string AppVersion,
    string AppBuild,
    string Locale,
    string OsVersion,
    string Name,
    string? SocketPublicKey = null
);

/// <summary>
/// Fields without defaults must be supplied; UnackedEvents and SocketKeyRegistered fall back to 0
/// and false when omitted.
/// </summary>
public sealed record PushRelayDevice(
    Guid DeviceId,
    string Platform,
    bool PushTokenRegistered,
    DateTimeOffset? PushTokenInvalidatedAt,
    string? PushTokenInvalidReason,
    string AppVersion,
    string AppBuild,
    DateTimeOffset CreatedAt,
    List<PushRelayMailbox> Mailboxes,
    string Name,
    string OsVersion,
    int UnackedEvents = 0,
    bool SocketKeyRegistered = false
);

public sealed record PushRelayPushTestResponse(string Status);

/// <summary>
/// AckedAt stays null until the event is acknowledged.
/// </summary>
public sealed record PushRelayDeviceEvent(
    Guid Id,
    string Kind,
    Dictionary<string, string> Payload,
    DateTimeOffset SentAt,
    DateTimeOffset? AckedAt
);
