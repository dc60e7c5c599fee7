namespace Seldevex.Authentication.OAuth;

/// <summary>
/// The platform's in-app browser sign-in, when it has one; resolved by
/// <see cref="OAuthServiceCollectionExtensions.AddSeldevexOAuth"/> for <see cref="OAuthTokenService"/>.
/// </summary>
public interface IOAuthBrowserBroker
{
}
