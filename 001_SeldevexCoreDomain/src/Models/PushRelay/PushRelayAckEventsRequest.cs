namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Acknowledges device events by listed ids, optionally also everything up to UpTo.
/// </summary>
public sealed record PushRelayAckEventsRequest(List<Guid> EventIds, Guid? UpTo);
