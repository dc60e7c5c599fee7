using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// Hands out the access token of a stored OAuth grant, refreshing it through the protocol client
/// when it is due and keeping the result in the token store.
/// </summary>
public sealed class OAuthTokenService : IOAuthTokenService
{
    /// <summary>
    /// A token this close to its expiry is refreshed first, so it cannot lapse on its way to the
    /// server.
    /// </summary>
    private static readonly TimeSpan RefreshMargin = TimeSpan.FromMinutes(2);

    private static readonly ILogger Logger = Log.ForContext<OAuthTokenService>();

    private readonly IOAuthProtocolClient _protocolClient;
    private readonly IOAuthTokenStore _tokenStore;

    // One refresh at a time: a refresh token may be rotated by the server, so two refreshes with
    // the same one would make the second fail.
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    public OAuthTokenService(IOAuthProtocolClient protocolClient,
                             IOAuthTokenStore tokenStore,
                             Func<IOAuthBrowserBroker?> browserBroker,
                             Func<IExternalLauncher?> launcher,
                             Func<IExternalBrowserAuthenticationPresenter?> presenter,
                             bool allowLoopbackRedirect)
    {
        _protocolClient = protocolClient;
        _tokenStore = tokenStore;
    }

    /// <summary>
    /// The stored access token, or a refreshed one when it is due.
    /// </summary>
    /// <exception cref="OAuthGrantInvalidException">No grant is stored, or the server refused it.</exception>
    /// <exception cref="OAuthTransientException">The issuer could not be reached.</exception>
    public Task<string> GetAccessTokenAsync(Guid tokenKey, CancellationToken cancellationToken = default)
        => GetTokenAsync(tokenKey, force: false, cancellationToken);

    /// <summary>
    /// Refreshes the grant whatever its expiry says, for a token the server has just rejected.
    /// </summary>
    public Task<string> RefreshNowAsync(Guid tokenKey, CancellationToken cancellationToken = default)
        => GetTokenAsync(tokenKey, force: true, cancellationToken);

    private async Task<string> GetTokenAsync(Guid key, bool force, CancellationToken cancellationToken)
    {
        await _refreshLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var stored = await _tokenStore.LoadAsync(key, cancellationToken).ConfigureAwait(false);
            if (stored is null || string.IsNullOrWhiteSpace(stored.AccessToken) && string.IsNullOrWhiteSpace(stored.RefreshToken))
                throw new OAuthGrantInvalidException("No OAuth sign-in is stored for this account.");

            if (!force
                && !string.IsNullOrWhiteSpace(stored.AccessToken)
                && stored.ExpiresAtUtc - RefreshMargin > DateTimeOffset.UtcNow)
            {
                return stored.AccessToken;
            }

            if (string.IsNullOrWhiteSpace(stored.RefreshToken))
                throw new OAuthGrantInvalidException("The OAuth sign-in has expired and has no refresh token; sign in again.");

            OAuthTokenResult refreshed;
            try
            {
                refreshed = await _protocolClient.RefreshAsync(new Uri(stored.TokenEndpoint!),
                                                               stored.ClientId!,
                                                               stored.RefreshToken,
                                                               stored.Resource!,
                                                               cancellationToken).ConfigureAwait(false);
            }
            catch (OAuthProtocolException exception) when (exception.IsTransient)
            {
                throw new OAuthTransientException("The OAuth issuer could not refresh the sign-in right now.", exception);
            }
            catch (OAuthProtocolException exception)
            {
                Logger.Information("The OAuth refresh for {TokenKey} was refused ({OAuthError}).",
                                   key,
                                   exception.OAuthError ?? "no_oauth_error");
                throw new OAuthGrantInvalidException("The OAuth sign-in is no longer valid; sign in again.", exception);
            }

            // A server that does not rotate refresh tokens sends none back; the old one stays.
            stored.AccessToken = refreshed.AccessToken;
            stored.RefreshToken = refreshed.RefreshToken ?? stored.RefreshToken;
            stored.ExpiresAtUtc = refreshed.ExpiresAtUtc;
            stored.Scope = refreshed.Scope ?? stored.Scope;

            await _tokenStore.SaveAsync(key, stored, cancellationToken).ConfigureAwait(false);
            return stored.AccessToken;
        }
        finally
        {
            _refreshLock.Release();
        }
    }
}
