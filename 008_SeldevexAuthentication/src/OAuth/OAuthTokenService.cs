using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Authorization;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// Runs the interactive OAuth sign-in and hands out the access token of a stored OAuth grant,
/// refreshing it through the protocol client when it is due and keeping the result in the token
/// store.
/// </summary>
public sealed class OAuthTokenService : IOAuthTokenService
{
    /// <summary>
    /// A token this close to its expiry is refreshed first, so it cannot lapse on its way to the
    /// server.
    /// </summary>
    private static readonly TimeSpan RefreshMargin = TimeSpan.FromMinutes(2);

    /// <summary>
    /// How long the user has to finish the sign-in in the browser.
    /// </summary>
    private static readonly TimeSpan SignInTimeout = TimeSpan.FromMinutes(5);

    private static readonly ILogger Logger = Log.ForContext<OAuthTokenService>();

    private readonly IOAuthProtocolClient _protocolClient;
    private readonly IOAuthTokenStore _tokenStore;
    private readonly Func<IOAuthBrowserBroker?> _browserBroker;
    private readonly Func<IExternalLauncher?> _launcher;
    private readonly Func<IExternalBrowserAuthenticationPresenter?> _presenter;
    private readonly bool _allowLoopbackRedirect;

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
        _browserBroker = browserBroker;
        _launcher = launcher;
        _presenter = presenter;
        _allowLoopbackRedirect = allowLoopbackRedirect;
    }

    /// <summary>
    /// Signs in with the profile's issuer: registers a client when the profile has none, gets the
    /// code through a loopback redirect or the browser broker's custom-scheme callback, exchanges
    /// it with PKCE and keeps the grant under a new key.
    /// </summary>
    /// <exception cref="OAuthSignInException">The browser sign-in gave no code; the errors of
    /// the loopback receiver and of <see cref="OAuthAuthorizationCallback.ReadCode"/> pass through.</exception>
    public async Task<OAuthSetupSession> SignInAsync(AccountOAuthProfile profile, CancellationToken cancellationToken = default)
    {
        var endpoints = await _protocolClient.ResolveEndpointsAsync(profile, cancellationToken).ConfigureAwait(false);

        var clientId = profile.ClientId;
        var redirectKind = _allowLoopbackRedirect ? OAuthRedirectKind.Loopback : OAuthRedirectKind.CustomScheme;
        if (string.IsNullOrWhiteSpace(clientId))
        {
            var registration = await _protocolClient.RegisterClientAsync(endpoints.RegistrationEndpoint!,
                                                                         profile.Scopes,
                                                                         preferCustomScheme: !_allowLoopbackRedirect,
                                                                         cancellationToken,
                                                                         _allowLoopbackRedirect).ConfigureAwait(false);
            clientId = registration.ClientId;
            redirectKind = registration.RedirectKind;
        }

        var state = GoogleAuthorizationPkce.CreateState();
        var verifier = GoogleAuthorizationPkce.CreateCodeVerifier();
        var challenge = GoogleAuthorizationPkce.CreateChallenge(verifier);
        Uri Authorize(Uri redirect) => _protocolClient.BuildAuthorizationUri(endpoints, clientId, profile.Scopes, null!, redirect, state, challenge, null!);

        string code;
        Uri redirectUri;
        if (redirectKind == OAuthRedirectKind.Loopback)
        {
            var launcher = _launcher() ?? throw NoBrowser();
            var received = await new OAuthLoopbackReceiver(launcher, _presenter()!)
                .ReceiveAsync(Authorize, state, endpoints.Issuer, new Uri(endpoints.Issuer).Host, null, SignInTimeout, cancellationToken)
                .ConfigureAwait(false);
            (code, redirectUri) = (received!.Code, received.RedirectUri);
        }
        else
        {
            var broker = _browserBroker() ?? throw NoBrowser();
            redirectUri = OAuthRedirect.CustomSchemeRedirectUri;
            var callback = await broker.AuthorizeAsync(Authorize(redirectUri), redirectUri.Scheme, cancellationToken).ConfigureAwait(false);
            code = OAuthAuthorizationCallback.ReadCode(callback.Query, isAbsoluteRedirect: true, state, endpoints.Issuer);
        }

        var tokens = await _protocolClient.ExchangeCodeAsync(endpoints.TokenEndpoint, clientId, code, verifier, redirectUri, null!, cancellationToken)
                                          .ConfigureAwait(false);
        var key = Guid.NewGuid();
        await _tokenStore.SaveAsync(key, new OAuthStoredToken
        {
            TokenEndpoint = endpoints.TokenEndpoint.AbsoluteUri,
            ClientId = clientId,
            AccessToken = tokens.AccessToken,
            RefreshToken = tokens.RefreshToken,
            ExpiresAtUtc = tokens.ExpiresAtUtc,
            Scope = tokens.Scope,
        }, cancellationToken).ConfigureAwait(false);

        // The session's profile names the client and endpoints the grant was made with.
        var signedIn = profile.Clone();
        signedIn.ClientId = clientId;
        signedIn.AuthorizationEndpoint = endpoints.AuthorizationEndpoint.AbsoluteUri;
        signedIn.TokenEndpoint = endpoints.TokenEndpoint.AbsoluteUri;
        signedIn.RevocationEndpoint = endpoints.RevocationEndpoint?.AbsoluteUri!;
        return new OAuthSetupSession(key, signedIn) { HasRefreshToken = !string.IsNullOrEmpty(tokens.RefreshToken) };

        static OAuthSignInException NoBrowser()
            => new(OAuthSignInFailureKind.Infrastructure, "No browser is available on this device for the sign-in.", null);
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
