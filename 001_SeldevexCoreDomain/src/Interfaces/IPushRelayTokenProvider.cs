/*
 * Supplies push relay access tokens; its only other member is Invalidate.
 */
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.Core.Domain.Interfaces;

public interface IPushRelayTokenProvider
{
    Task<PushRelayAccessToken> GetTokenAsync(CancellationToken cancellationToken = default);

    void Invalidate();
}
