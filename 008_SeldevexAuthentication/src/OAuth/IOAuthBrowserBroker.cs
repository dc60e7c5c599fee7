using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// The platform's in-app browser sign-in, when it has one; resolved by
/// <see cref="OAuthServiceCollectionExtensions.AddSeldevexOAuth"/> for <see cref="OAuthTokenService"/>,
/// which hands it the authorization address and reads the code from the custom-scheme callback
/// that <see cref="ISeldevexAccountBrowserAuthBroker.AuthorizeAsync"/> returns.
/// </summary>
public interface IOAuthBrowserBroker : ISeldevexAccountBrowserAuthBroker
{
}
