namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// (008's, asked of h-f) Access tokens for a stored OAuth grant.
/// </summary>
public interface IOAuthTokenService
{
    Task<string> GetAccessTokenAsync(Guid tokenKey, CancellationToken cancellationToken = default);

    Task<string> RefreshNowAsync(Guid tokenKey, CancellationToken cancellationToken = default);
}
