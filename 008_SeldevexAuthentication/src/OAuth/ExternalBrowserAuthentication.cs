using System;
using System.Threading.Tasks;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// What the application shows while the sign-in runs in the system browser.
/// </summary>
public sealed record ExternalBrowserAuthenticationRequest(string ProviderDisplayName, Uri AuthorizationUri);

/// <summary>
/// Shows the application's own view of a sign-in that runs in the system browser; the view can
/// cancel the sign-in through the action it is given.
/// </summary>
public interface IExternalBrowserAuthenticationPresenter
{
    Task<IExternalBrowserAuthenticationSession> ShowAsync(ExternalBrowserAuthenticationRequest request, Action cancel);
}

/// <summary>
/// The view shown by <see cref="IExternalBrowserAuthenticationPresenter"/>; disposing it closes it.
/// </summary>
public interface IExternalBrowserAuthenticationSession : IAsyncDisposable
{
    Task NotifyBrowserLaunchFailedAsync();

    Task NotifyRedirectReceivedAsync();
}
