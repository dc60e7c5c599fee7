/*
 * Push relay client: reads the well-known data and lists a device's events, paged by since and
 * limit.
 */
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.Core.Domain.Interfaces;

public interface IPushRelayClient
{
    Task<PushRelayWellKnown> GetWellKnownAsync(CancellationToken cancellationToken = default);

    Task<PushRelayDeviceEventList> ListDeviceEventsAsync(Guid deviceId, Guid? since, int limit, bool unacked, CancellationToken cancellationToken = default);
}
