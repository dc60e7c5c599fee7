using System.Security.Cryptography;
using System.Text;

namespace Seldevex.Authentication;

/// <summary>
/// Google OAuth 2.0 (PKCE) helpers for the desktop installed-app flow.
/// </summary>
public static class GoogleAuthorizationPkce
{
    /// <summary>
    /// Generates a random CSRF state value.
    /// </summary>
    public static string CreateState() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

    /// <summary>
    /// Generates a Base64Url-safe PKCE verifier.
    /// </summary>
    public static string CreateCodeVerifier() => Base64UrlEncode(RandomNumberGenerator.GetBytes(48));

    /// <summary>
    /// S256 challenge: SHA-256 of the verifier's ASCII bytes in Base64Url form. The 32-byte hash
    /// gives 43 characters, and the 48-byte verifier gives 64.
    /// </summary>
    public static string CreateChallenge(string codeVerifier)
        => Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)));

    /// <summary>
    /// Appends the S256 challenge for a code verifier.
    /// </summary>
    public static Uri AppendChallenge(Uri authorizationUri, string codeVerifier)
    {
        string challenge = CreateChallenge(codeVerifier);
        // If the URI already has a query, the challenge is appended with '&'.
        string separator = string.IsNullOrEmpty(authorizationUri.Query) ? "?" : "&";

        return new Uri($"{authorizationUri.AbsoluteUri}{separator}code_challenge={Uri.EscapeDataString(challenge)}&code_challenge_method=S256");
    }

    /// <summary>
    /// Base64Url as PKCE requires: padding dropped, '+' becomes '-' and '/' becomes '_'.
    /// </summary>
    private static string Base64UrlEncode(byte[] value)
        => Convert.ToBase64String(value).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
