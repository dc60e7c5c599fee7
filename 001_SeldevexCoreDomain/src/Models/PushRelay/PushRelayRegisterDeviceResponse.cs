using System;
using System.Text.Json.Serialization;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Relay reply carrying the device id assigned or confirmed, plus the server's clock time.
/// </summary>
public sealed record PushRelayRegisterDeviceResponse(
    [property: JsonPropertyName("deviceId")] Guid DeviceId,
    [property: JsonPropertyName("serverTime")] DateTimeOffset ServerTime);
