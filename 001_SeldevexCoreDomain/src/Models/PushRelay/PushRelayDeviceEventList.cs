namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// One page of device events; NextSince and HasMore drive fetching the following page.
/// </summary>
public sealed record PushRelayDeviceEventList(
    List<PushRelayDeviceEvent> Events,
    Guid? NextSince,
    bool HasMore,
    bool SinceFound,
    int RetentionHours);
