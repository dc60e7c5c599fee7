using System;
using System.Threading;
using System.Threading.Tasks;
using AuthenticationServices;
using Foundation;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Platform.Apple.Services;

/// <summary>
/// Browser sign-in through ASWebAuthenticationSession. The session captures the callback to our
/// URI scheme and cancels cleanly.
/// </summary>
public sealed class AppleWebAuthenticationBroker : ISeldevexAccountBrowserAuthBroker
{
    private readonly IDispatcher _dispatcher;
    private readonly IASWebAuthenticationPresentationContextProviding _presentationAnchor;
    private readonly Func<bool> _hasAnchor;

    public AppleWebAuthenticationBroker(
        IDispatcher dispatcher,
        IASWebAuthenticationPresentationContextProviding anchor,
        Func<bool> hasAnchor)
    {
        _dispatcher = dispatcher;
        _presentationAnchor = anchor;
        _hasAnchor = hasAnchor;
    }

    /// <summary>
    /// Completes with the callback URL captured by the session, is canceled when the user closes
    /// the sheet or the token fires, and faults when no window can present the sheet or the session
    /// fails to start.
    /// </summary>
    public async Task<Uri> AuthorizeAsync(Uri authorizationUri, string callbackScheme, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(authorizationUri);
        ArgumentException.ThrowIfNullOrWhiteSpace(callbackScheme);
        cancellationToken.ThrowIfCancellationRequested();

        // Continuations run asynchronously so that completing from the session callback or from
        // the UI thread never runs the awaiting caller inline on that thread.
        var completion = new TaskCompletionSource<Uri>(TaskCreationOptions.RunContinuationsAsynchronously);
        ASWebAuthenticationSession? session = null;

        await _dispatcher.ExecuteOnUIThread(() =>
        {
            // The token may fire between the check above and this dispatch, so it is checked again
            // before any UI is shown.
            if (cancellationToken.IsCancellationRequested)
            {
                completion.TrySetCanceled(cancellationToken);
                return;
            }

            if (!_hasAnchor())
            {
                completion.TrySetException(
                    new InvalidOperationException("Browser sign-in requires a visible window."));
                return;
            }

            var url = NSUrl.FromString(authorizationUri.AbsoluteUri);
            if (url is null)
            {
                completion.TrySetException(
                    new InvalidOperationException("The sign-in address is not a valid URL."));
                return;
            }

            session = CreateSession(url, callbackScheme, (callbackUrl, error) =>
            {
                Complete(completion, callbackUrl, error);
            });

            // Present from the application window.
            session.PresentationContextProvider = _presentationAnchor;

            // When Start fails the completion handler is not relied on to fire, so the task is
            // faulted here.
            if (!session.Start())
            {
                completion.TrySetException(
                    new InvalidOperationException("The browser sign-in session could not start."));
            }
        }).ConfigureAwait(false);

        // Registered only after the UI step, so session is already set or the task is already
        // complete; Cancel must be called on the UI thread.
        using var registration = cancellationToken.Register(() =>
        {
            // Only the caller that wins the completion cancels the session, so a session that
            // already returned its URL is left alone.
            if (completion.TrySetCanceled(cancellationToken))
            {
                _dispatcher.ExecuteOnUIThread(() => session?.Cancel());
            }
        });

        return await completion.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// The callback-object constructor is used where the OS provides it; older systems take the
    /// bare scheme string.
    /// </summary>
    private static ASWebAuthenticationSession CreateSession(
        NSUrl url,
        string scheme,
        ASWebAuthenticationSessionCompletionHandler handler)
        => OperatingSystem.IsIOSVersionAtLeast(17, 4) || OperatingSystem.IsMacOSVersionAtLeast(14, 4)
            ? new ASWebAuthenticationSession(url, ASWebAuthenticationSessionCallback.Create(scheme), handler)
            : new ASWebAuthenticationSession(url, scheme, handler);

    private static void Complete(TaskCompletionSource<Uri> completion, NSUrl? callbackUrl, NSError? error)
    {
        if (error is not null)
        {
            // User cancellation maps to a canceled task instead of an error, so callers can tell
            // it apart from a failure.
            if (error.Domain == ASWebAuthenticationSessionErrorCode.CanceledLogin.GetDomain()?.ToString()
                && error.Code == (long)ASWebAuthenticationSessionErrorCode.CanceledLogin)
            {
                completion.TrySetCanceled();
            }
            else
            {
                completion.TrySetException(
                    new InvalidOperationException($"Browser sign-in failed: {error.LocalizedDescription}"));
            }
            return;
        }

        // A callback without an error but with no parsable absolute URL is reported as a failure,
        // never as an empty result.
        var rawUrl = callbackUrl?.AbsoluteString;
        if (rawUrl is not null && Uri.TryCreate(rawUrl, UriKind.Absolute, out var redirectUri))
        {
            completion.TrySetResult(redirectUri);
        }
        else
        {
            completion.TrySetException(
                new InvalidOperationException("Browser sign-in returned no redirect."));
        }
    }
}
