namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Acked holds the count of events the relay accepted as acknowledged.
/// </summary>
public sealed record PushRelayAckEventsResponse(int Acked);
