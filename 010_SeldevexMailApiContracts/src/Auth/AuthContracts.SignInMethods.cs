using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Seldevex.Mail.Api.Contracts.Auth;

/// <summary>
/// Access and refresh tokens each carry their own expiry, so a client can tell when the access
/// token alone has lapsed and the refresh token can still renew it.
/// </summary>
public sealed record AuthResultDto(
    AuthUserDto User,
    string AccessToken,
    DateTimeOffset AccessTokenExpiresAtUtc,
    string RefreshToken,
    DateTimeOffset RefreshTokenExpiresAtUtc);

/// <summary>
/// Which sign-in methods an account has: whether it has a password, the external
/// providers linked to it, and the providers still available to link.
/// </summary>
public sealed record SignInMethodsDto(
    bool HasPassword,
    IReadOnlyList<LinkedSignInMethodDto> Linked,
    IReadOnlyList<string> Available);

/// <summary>One external sign-in method linked to an account.</summary>
public sealed record LinkedSignInMethodDto(
    string Provider,
    string Email,
    DateTimeOffset? LinkedUtc);

/// <summary>
/// Starts linking one external sign-in method onto the signed-in account. The client owns
/// the PKCE exchange: <c>CodeChallenge</c> comes from its own verifier, and the verifier
/// travels back to the server only on <see cref="CompleteSignInMethodLinkRequest"/>.
/// </summary>
public sealed record StartSignInMethodLinkRequest(
    [Required][StringLength(128)] string CodeChallenge);

/// <summary>
/// The address that continues the link started with the code challenge above.
/// </summary>
public sealed record StartSignInMethodLinkResultDto(string AuthorizationUrl);

/// <summary>
/// CodeVerifier must be the verifier whose challenge went out on the start request. The
/// 128-character limit matches the limit on CodeChallenge.
/// </summary>
public sealed record CompleteSignInMethodLinkRequest(
    [Required][StringLength(512)] string Code,
    [Required][StringLength(128)] string CodeVerifier);

/// <summary>
/// Reports a sign-in method to the server, identified by a token.
/// </summary>
public sealed record ReportSignInMethodRequest(
    [Required][StringLength(4096)] string Token);

public sealed record ReportSignInMethodResultDto(string Provider);

/// <summary>The signed-in user an auth result belongs to.</summary>
public sealed record AuthUserDto(
    Guid Id,
    string Email,
    string? DisplayName);
