using System;
using System.Text.Json.Serialization;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// JSON body for registering a device with the push relay. SocketPublicKey and DeviceId are
/// optional and default to null.
/// </summary>
public sealed record PushRelayRegisterDeviceRequest(
    [property: JsonPropertyName("platform")] string Platform,
    [property: JsonPropertyName("pushToken")] string PushToken,
    [property: JsonPropertyName("appVersion")] string AppVersion,
    [property: JsonPropertyName("appBuild")] string AppBuild,
    [property: JsonPropertyName("locale")] string Locale,
    [property: JsonPropertyName("osVersion")] string OsVersion,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("socketPublicKey")] string SocketPublicKey = null,
    [property: JsonPropertyName("deviceId")] Guid? DeviceId = null);
