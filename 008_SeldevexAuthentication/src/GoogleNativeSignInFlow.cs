/*
 * Runs Google's native sign-in in two steps that share one GoogleNativeSignInRequest.
 * CreateRequest makes a fresh state and PKCE verifier and builds the consent URL from them. The
 * caller must pass that same request, along with the URI the browser returned to, to
 * ExchangeForIdTokenAsync. That method validates the callback, posts the code and verifier to the
 * token endpoint and returns the id_token string. Problems found here are raised as
 * InvalidOperationException with a readable message.
 */
using System.Text.Json;

namespace Seldevex.Authentication;

/// <summary>Contains the client-side state required for native Google Sign In.</summary>
public sealed record GoogleNativeSignInRequest(
    string ClientId,
    Uri AuthorizationUri,
    Uri RedirectUri,
    string State,
    string CodeVerifier);

/// <summary>Builds and completes Google's native client PKCE flow.</summary>
public static class GoogleNativeSignInFlow
{
    private const string AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
    private const string TokenEndpoint = "https://oauth2.googleapis.com/token";
    /// <summary>
    /// Space-separated scope list, escaped by Query into "openid%20email%20profile".
    /// </summary>
    private const string Scopes = "openid email profile";

    /// <summary>Creates a browser request using Google's individual-app custom scheme.</summary>
    public static GoogleNativeSignInRequest CreateRequest(string clientId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(clientId);

        Uri redirectUri = GoogleCustomSchemeRedirect.GetRedirectUri(clientId);
        string state = GoogleAuthorizationPkce.CreateState();
        string codeVerifier = GoogleAuthorizationPkce.CreateCodeVerifier();
        Dictionary<string, string> parameters = new()
        {
            ["client_id"] = clientId,
            ["redirect_uri"] = redirectUri.AbsoluteUri,
            ["response_type"] = "code",
            ["scope"] = Scopes,
            ["state"] = state,
        };

        // The URL already has a query, so AppendChallenge joins with "&" and adds code_challenge
        // and code_challenge_method=S256 after state.
        Uri authorizationUri = GoogleAuthorizationPkce.AppendChallenge(
            new Uri(AuthorizationEndpoint + "?" + Query(parameters)),
            codeVerifier);

        return new GoogleNativeSignInRequest(clientId, authorizationUri, redirectUri, state, codeVerifier);
    }

    /// <summary>Exchanges the authorization code for Google's OpenID Connect ID token.</summary>
    public static async Task<string> ExchangeForIdTokenAsync(
        HttpClient httpClient,
        GoogleNativeSignInRequest request,
        Uri callbackUri,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(httpClient);
        ArgumentNullException.ThrowIfNull(request);

        var callback = GoogleCustomSchemeRedirect.ParseCallback(callbackUri, request.RedirectUri, request.State);
        // Testing Code covers every Failed result from ParseCallback.
        if (callback.Code is null)
        {
            // A state mismatch gets its own message. Other labels are embedded as they are, for
            // example "invalid_code" becomes "Google sign-in failed: invalid_code".
            string reason = callback.Error == "invalid_state"
                ? "Google sign-in returned an invalid state value."
                : $"Google sign-in failed: {callback.Error}";
            throw new InvalidOperationException(reason);
        }

        using FormUrlEncodedContent content = new(new Dictionary<string, string>
        {
            ["client_id"] = request.ClientId,
            ["code"] = callback.Code,
            ["code_verifier"] = request.CodeVerifier,
            ["redirect_uri"] = request.RedirectUri.AbsoluteUri,
            ["grant_type"] = "authorization_code",
        });

        using HttpResponseMessage response = await httpClient
            .PostAsync(TokenEndpoint, content, cancellationToken)
            .ConfigureAwait(false);
        // The body is read before the status check so that a rejected request can still report
        // Google's error field through ReadError.
        string body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"Google rejected the sign-in code ({(int)response.StatusCode}: {ReadError(body)}).");

        // A successful response with no usable token is treated as a failure, not returned as
        // null.
        return ReadIdToken(body) ?? throw new InvalidOperationException("Google returned no ID token.");
    }

    /// <summary>Extracts the ID token from Google's token response.</summary>
    public static string? ReadIdToken(string tokenResponse)
    {
        // Returns null for malformed JSON, a missing id_token, a non-string value or an empty
        // string. Only a non-empty string is returned.
        try
        {
            using var document = JsonDocument.Parse(tokenResponse);
            return document.RootElement.TryGetProperty("id_token", out var token)
                && token.ValueKind == JsonValueKind.String
                && token.GetString() is { Length: > 0 } value ? value : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Falls back to "unknown" when the body is not JSON or has no string error field, so the
    /// exception message always has a value.
    /// </summary>
    private static string ReadError(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            return document.RootElement.TryGetProperty("error", out var error)
                && error.ValueKind == JsonValueKind.String
                    ? error.GetString() ?? "unknown"
                    : "unknown";
        }
        catch (JsonException)
        {
            return "unknown";
        }
    }

    /// <summary>
    /// Both keys and values go through EscapeDataString, so the redirect URI's ':' and '/' are
    /// percent-encoded. Entries are joined in enumeration order.
    /// </summary>
    private static string Query(IEnumerable<KeyValuePair<string, string>> values)
        => string.Join("&", values.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
}
