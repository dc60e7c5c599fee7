namespace Seldevex.Authentication.OAuth;

/// <summary>
/// The redirect a registered client uses to receive the authorization response.
/// </summary>
public enum OAuthRedirectKind
{
    /// <summary>A one-shot listener on http://127.0.0.1 with a port chosen per sign-in.</summary>
    Loopback,

    /// <summary>The app's own URI scheme (<c>OAuthRedirect.CustomSchemeRedirectUri</c>).</summary>
    CustomScheme,
}
