using System;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// Why an interactive sign-in did not produce an authorization code.
/// </summary>
public enum OAuthSignInFailureKind
{
    /// <summary>This device could not run the sign-in (no listener, no browser).</summary>
    Infrastructure,

    Timeout,

    Cancelled,

    /// <summary>The redirect did not belong to this sign-in: wrong state or issuer, or no code.</summary>
    InvalidResponse,

    /// <summary>The authorization server answered with an OAuth error.</summary>
    ProviderError,
}

/// <summary>
/// An interactive sign-in that ended without an authorization code.
/// </summary>
public sealed class OAuthSignInException(OAuthSignInFailureKind kind, string message, Exception? innerException) : Exception(message, innerException)
{
    public OAuthSignInFailureKind Kind { get; } = kind;
}
