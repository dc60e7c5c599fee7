/*
 * Carries an authorization code with its redirect URI and PKCE verifier.
 */
namespace Seldevex.Authentication;

public sealed record GoogleAuthorizationCode(
    string Code,
    Uri RedirectUri,
    string CodeVerifier);
