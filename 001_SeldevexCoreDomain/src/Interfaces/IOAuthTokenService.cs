using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Models.Authorization;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// The interactive OAuth sign-in, and access tokens for the grant it stores.
/// </summary>
public interface IOAuthTokenService
{
    /// <summary>
    /// Signs in with the profile's issuer in the browser and keeps the grant under the returned
    /// session's key.
    /// </summary>
    Task<OAuthSetupSession> SignInAsync(AccountOAuthProfile profile, CancellationToken cancellationToken = default);

    Task<string> GetAccessTokenAsync(Guid tokenKey, CancellationToken cancellationToken = default);

    Task<string> RefreshNowAsync(Guid tokenKey, CancellationToken cancellationToken = default);
}
