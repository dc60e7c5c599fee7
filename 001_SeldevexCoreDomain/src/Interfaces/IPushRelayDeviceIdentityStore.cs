/*
 * Loads the stored push relay device identity, which can be null.
 */
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.Core.Domain.Interfaces;

public interface IPushRelayDeviceIdentityStore
{
    Task<PushRelayDeviceIdentity?> LoadAsync(CancellationToken cancellationToken = default);
}
