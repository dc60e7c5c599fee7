using System;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Device registered with the push relay; the nullable user and timestamps may be absent from a
/// reply.
/// </summary>
public sealed record RelayDeviceDto(
    Guid DeviceId,
    string Credential,
    string Platform,
    string AttestationKind,
    Guid? UserId,
    DateTimeOffset? CreatedAt,
    DateTimeOffset? LastSeenAt,
    DateTimeOffset? ExpiresUtc);
