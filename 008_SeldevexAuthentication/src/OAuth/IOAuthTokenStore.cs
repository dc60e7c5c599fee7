using System;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// Keeps the OAuth grant of each account or setup session, keyed by its id.
/// </summary>
public interface IOAuthTokenStore
{
    /// <returns>The stored grant, or <c>null</c> when none is kept for the key.</returns>
    Task<OAuthStoredToken?> LoadAsync(Guid key, CancellationToken cancellationToken = default);

    Task SaveAsync(Guid key, OAuthStoredToken token, CancellationToken cancellationToken = default);
}
