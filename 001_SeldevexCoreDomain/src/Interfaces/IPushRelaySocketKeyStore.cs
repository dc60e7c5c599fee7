/*
 * Returns the relay socket device key, creating it if none exists.
 */
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.Core.Domain.Interfaces;

public interface IPushRelaySocketKeyStore
{
    Task<PushRelaySocketDeviceKey> GetOrCreateAsync(CancellationToken cancellationToken = default);
}
