using System;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// Exception that carries the RFC 6749 <c>error</c> code, HTTP status and a
/// transient/fatal distinction.
/// </summary>
public sealed class OAuthProtocolException(string message, string? oauthError = null, int? statusCode = null, bool retryable = false, Exception? inner = null) : Exception(message, inner)
{
    /// <summary>RFC 6749 <c>error</c> code, e.g. <c>invalid_client</c>.</summary>
    public string? OAuthError { get; } = oauthError;

    /// <summary>HTTP status code returned by the authorization server, when an HTTP round trip happened.</summary>
    public int? StatusCode { get; } = statusCode;

    /// <summary>True when the failure may succeed on retry.</summary>
    public bool IsTransient { get; } = retryable;
}
