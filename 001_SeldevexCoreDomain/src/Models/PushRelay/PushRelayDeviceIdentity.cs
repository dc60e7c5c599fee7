namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// SeldevexUserId may be null; Platform and registration time are always present.
/// </summary>
public sealed record PushRelayDeviceIdentity(Guid DeviceId, Guid? SeldevexUserId, string Platform, DateTime RegisteredAtUtc);
