using System;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// Reads an authorization response (RFC 6749 §4.1.2, RFC 9207) that came back to a redirect.
/// </summary>
public static class OAuthAuthorizationCallback
{
    /// <summary>
    /// Returns the authorization code, or throws <see cref="OAuthSignInException"/> when the
    /// response does not belong to this sign-in or carries an OAuth error.
    /// </summary>
    /// <param name="response">The query of the redirect, without '?'.</param>
    /// <param name="issuer">The issuer the sign-in was started with; when given, an <c>iss</c>
    /// parameter in the response must name it.</param>
    public static string ReadCode(string response, bool isAbsoluteRedirect, string expectedState, string? issuer)
    {
        var values = ReadQuery(response ?? string.Empty);
        values.TryGetValue("state", out var state);
        values.TryGetValue("code", out var code);
        values.TryGetValue("error", out var error);
        values.TryGetValue("iss", out var responseIssuer);

        // State first: a response without this sign-in's state, error responses included, is
        // not this sign-in's answer.
        if (!string.Equals(state, expectedState, StringComparison.Ordinal))
        {
            throw new OAuthSignInException(OAuthSignInFailureKind.InvalidResponse,
                                           "The sign-in response does not belong to this sign-in.",
                                           null);
        }

        // RFC 9207: an iss that names another issuer means the response came from another server
        // (mix-up attack), whatever else it says.
        if (issuer is not null && responseIssuer is not null && !OAuthProtocolClient.IssuerEquals(responseIssuer, issuer))
        {
            throw new OAuthSignInException(OAuthSignInFailureKind.InvalidResponse,
                                           "The sign-in response came from a different issuer.",
                                           null);
        }

        if (!string.IsNullOrWhiteSpace(error))
        {
            throw new OAuthSignInException(OAuthSignInFailureKind.ProviderError,
                                           $"The sign-in was refused ({error}).",
                                           null);
        }

        if (string.IsNullOrWhiteSpace(code))
        {
            throw new OAuthSignInException(OAuthSignInFailureKind.InvalidResponse,
                                           "The sign-in response has no authorization code.",
                                           null);
        }

        return code;
    }

    /// <summary>
    /// Reads the query of a redirect, with or without its '?'. Each name is unescaped with '+'
    /// read as space, and only its first occurrence counts.
    /// </summary>
    internal static Dictionary<string, string> ReadQuery(string query)
    {
        if (query.StartsWith('?')) query = query[1..];

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            var name = Uri.UnescapeDataString((separator < 0 ? pair : pair[..separator]).Replace('+', ' '));
            var value = separator < 0 ? string.Empty : Uri.UnescapeDataString(pair[(separator + 1)..].Replace('+', ' '));
            values.TryAdd(name, value);
        }

        return values;
    }
}
