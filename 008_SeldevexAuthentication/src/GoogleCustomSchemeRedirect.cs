/*
 * Derives the reverse-DNS custom scheme and redirect URI from a Google OAuth client ID, and checks
 * a browser callback against that redirect and an expected state. GetScheme strips the client-ID
 * suffix and puts the reversed domain in front, and GetRedirectUri appends the fixed path to that
 * scheme. ParseCallback reads the callback query into a GoogleCustomSchemeCallback, which holds
 * either a code or an error label. Nothing is stored between calls.
 */
using Seldevex.Authentication.OAuth;

namespace Seldevex.Authentication;

/// <summary>Parses Google's reverse-DNS redirect URI for native applications.</summary>
public static class GoogleCustomSchemeRedirect
{
    private const string ClientIdSuffix = ".apps.googleusercontent.com";
    private const string SchemePrefix = "com.googleusercontent.apps.";
    private const string RedirectPath = "/oauthredirect";

    /// <summary>Gets the custom URI scheme registered for a Google client ID.</summary>
    public static string GetScheme(string clientId)
    {
        ArgumentNullException.ThrowIfNull(clientId);

        string trimmed = clientId.Trim();
        // The suffix match ignores case, and the suffix has a fixed length, so slicing it off
        // below works whatever its casing.
        if (!trimmed.EndsWith(ClientIdSuffix, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("The value is not a Google OAuth client ID.", nameof(clientId));

        string identifier = trimmed[..^ClientIdSuffix.Length];
        // IsSchemeText accepts an empty string, so the length check is what rejects a bare suffix.
        // Example: "123-ab.apps.googleusercontent.com" gives identifier "123-ab" and scheme
        // "com.googleusercontent.apps.123-ab".
        if (identifier.Length == 0 || !IsSchemeText(identifier))
            throw new ArgumentException("The value is not a Google OAuth client ID.", nameof(clientId));

        return (SchemePrefix + identifier).ToLowerInvariant();
    }

    /// <summary>Gets the custom-scheme redirect URI for a Google client ID.</summary>
    public static Uri GetRedirectUri(string clientId) => new($"{GetScheme(clientId)}:{RedirectPath}");

    /// <summary>Validates and parses a Google consent redirect URI.</summary>
    public static GoogleCustomSchemeCallback ParseCallback(Uri callbackUri, Uri redirectUri, string expectedState)
    {
        ArgumentNullException.ThrowIfNull(callbackUri);
        ArgumentNullException.ThrowIfNull(redirectUri);
        ArgumentNullException.ThrowIfNull(expectedState);

        // Only the scheme (any case) and the path (trailing slashes ignored) are compared. For the
        // redirect "com.googleusercontent.apps.123-ab:/oauthredirect" the path is
        // "/oauthredirect".
        if (!callbackUri.IsAbsoluteUri
            || !string.Equals(callbackUri.Scheme, redirectUri.Scheme, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(callbackUri.AbsolutePath.TrimEnd('/'), redirectUri.AbsolutePath.TrimEnd('/'), StringComparison.Ordinal))
        {
            return GoogleCustomSchemeCallback.Failed("invalid_redirect");
        }

        var values = OAuthAuthorizationCallback.ReadQuery(callbackUri.Query);
        values.TryGetValue("state", out string? responseState);
        values.TryGetValue("code", out string? code);
        values.TryGetValue("error", out string? error);

        // State is checked first, so a missing or mismatched state reports invalid_state even when
        // Google also sent an error.
        if (!string.Equals(responseState, expectedState, StringComparison.Ordinal))
            return GoogleCustomSchemeCallback.Failed("invalid_state");
        // A non-blank error parameter is passed through unchanged as the failure label.
        if (!string.IsNullOrWhiteSpace(error))
            return GoogleCustomSchemeCallback.Failed(error);
        if (string.IsNullOrWhiteSpace(code))
            return GoogleCustomSchemeCallback.Failed("invalid_code");

        return new GoogleCustomSchemeCallback(code, null);
    }

    /// <summary>
    /// Allows only ASCII letters, digits, '+', '-' and '.', and returns true for an empty string.
    /// </summary>
    private static bool IsSchemeText(string value)
    {
        foreach (char character in value)
        {
            bool isAllowed = char.IsAsciiLetterOrDigit(character)
                || character is '+' or '-' or '.';
            if (!isAllowed) return false;
        }

        return true;
    }
}

/// <summary>Parsed callback result for Google's custom-scheme redirect.</summary>
public sealed record GoogleCustomSchemeCallback(string? Code, string? Error)
{
    /// <summary>Whether Google returned an authorization code without an OAuth error.</summary>
    public bool IsSuccess => Code is not null && Error is null;

    /// <summary>
    /// A failure always has a null Code, which callers can test instead of IsSuccess.
    /// </summary>
    internal static GoogleCustomSchemeCallback Failed(string error) => new(null, error);
}
