using System;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Authentication.OAuth;

public sealed record OAuthEndpoints(
    string Issuer,
    Uri AuthorizationEndpoint,
    Uri TokenEndpoint,
    Uri? RevocationEndpoint,
    Uri? RegistrationEndpoint,
    OAuthServerMetadata Metadata);

/// <summary>
/// Carries the access token, an optional refresh token, its absolute UTC expiry and the granted
/// scope, which may be null.
/// </summary>
public sealed record OAuthTokenResult(
    string AccessToken,
    string? RefreshToken,
    DateTimeOffset ExpiresAtUtc,
    string? Scope);

/// <summary>
/// Pairs a registered client id with the redirect kind used during sign-in.
/// </summary>
public sealed record OAuthClientRegistration(
    string ClientId,
    OAuthRedirectKind RedirectKind);
