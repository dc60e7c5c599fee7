using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// Contract for the OAuth sign-in flow with a mail server: discover endpoints, optionally register
/// the app, build the authorization address, then exchange, refresh or revoke tokens.
/// </summary>
public interface IOAuthProtocolClient
{
    Task<OAuthServerMetadata> GetMetadataAsync(string issuer, CancellationToken cancellationToken = default);
    Task<OAuthServerMetadata> FindHostMetadataAsync(string host, CancellationToken cancellationToken = default);
    Task<OAuthEndpoints> ResolveEndpointsAsync(AccountOAuthProfile profile, CancellationToken cancellationToken = default);
    /// <summary>
    /// Builds endpoints from metadata already fetched, so no network call is made.
    /// </summary>
    OAuthEndpoints CreateEndpoints(string issuer, OAuthServerMetadata metadata, OAuthTrustSource trustSource);

    /// <summary>
    /// Loopback redirects are allowed unless the caller passes false.
    /// </summary>
    Task<OAuthClientRegistration> RegisterClientAsync(
        Uri registrationEndpoint,
        string scopes,
        bool preferCustomScheme,
        CancellationToken cancellationToken = default,
        bool allowLoopback = true);

    Uri BuildAuthorizationUri(
        OAuthEndpoints endpoints,
        string clientId,
        string scopes,
        string resource,
        Uri redirectUri,
        string state,
        string codeChallenge,
        string loginHint);

    /// <summary>
    /// The code verifier must be the one whose challenge went into the authorization address, and
    /// the redirect address must match the one used there.
    /// </summary>
    Task<OAuthTokenResult> ExchangeCodeAsync(
        Uri tokenEndpoint,
        string clientId,
        string code,
        string codeVerifier,
        Uri redirectUri,
        string resource,
        CancellationToken cancellationToken = default);

    Task<OAuthTokenResult> RefreshAsync(
        Uri tokenEndpoint,
        string clientId,
        string refreshToken,
        string resource,
        CancellationToken cancellationToken = default);

    Task RevokeAsync(
        Uri revocationEndpoint,
        string clientId,
        string token,
        string tokenTypeHint,
        CancellationToken cancellationToken = default);
}
