/*
 * Drives the web authentication broker and the native sign-in provider through the sessions and
 * controllers they create. The inline dispatcher runs UI work at once, so by the time
 * AuthorizeAsync or RequestCredentialAsync returns its task, Anchor already holds the session or
 * controller. The test then plays the user by navigating, cancelling or authorizing on it.
 */
using System.Text;
using AppKit;
using AuthenticationServices;
using Foundation;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Platform.Apple.Services;

namespace Seldevex.Platform.Apple.Tests;

/// <summary>
/// Runs the action on the calling thread and completes immediately, so UI-thread steps happen
/// synchronously in tests.
/// </summary>
internal sealed class InlineDispatcher : IDispatcher
{
    public Task ExecuteOnUIThread(Action action)
    {
        action();
        return Task.CompletedTask;
    }
}

/// <summary>
/// Records whichever session or controller asked for a presentation window, and hands back a new
/// window.
/// </summary>
internal sealed class Anchor : IASWebAuthenticationPresentationContextProviding, IASAuthorizationControllerPresentationContextProviding
{
    public ASWebAuthenticationSession? Session { get; private set; }

    public ASAuthorizationController? Controller { get; private set; }

    public NSWindow GetPresentationAnchor(ASWebAuthenticationSession session)
    {
        Session = session;
        return new NSWindow();
    }

    public NSWindow GetPresentationAnchor(ASAuthorizationController controller)
    {
        Controller = controller;
        return new NSWindow();
    }
}

public class AppleSignInTests
{
    private static readonly Uri Authorize = new("https://login.example.org/authorize?client_id=app");

    [Fact]
    public async Task WebBroker_ReturnsCallbackUrl()
    {
        var anchor = new Anchor();
        // The last argument returns true here; the next test shows that false makes authorization
        // fail.
        var broker = new AppleWebAuthenticationBroker(new InlineDispatcher(), anchor, () => true);

        var result = broker.AuthorizeAsync(Authorize, "seldevex", CancellationToken.None);
        // The session opens at the authorize URL.
        Assert.Equal(Authorize.AbsoluteUri, anchor.Session!.CurrentUrl!.AbsoluteString);
        anchor.Session.Navigate(NSUrl.FromString("https://login.example.org/consent")!);
        // Navigation that does not use the callback scheme leaves the task pending.
        Assert.False(result.IsCompleted);
        anchor.Session.Navigate(NSUrl.FromString("seldevex://oauth/callback?code=abc&state=s")!);

        // The first URL that uses the callback scheme completes the task with that URL.
        Assert.Equal(new Uri("seldevex://oauth/callback?code=abc&state=s"), await result);
    }

    [Fact]
    public async Task WebBroker_MapsUserCancelAndTokenCancelToCanceled_AndFailsWithoutWindow()
    {
        var anchor = new Anchor();
        var broker = new AppleWebAuthenticationBroker(new InlineDispatcher(), anchor, () => true);

        var closed = broker.AuthorizeAsync(Authorize, "seldevex", CancellationToken.None);
        // The user closing the sheet surfaces as cancellation, not as a failure.
        anchor.Session!.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => closed);

        using var cts = new CancellationTokenSource();
        var aborted = broker.AuthorizeAsync(Authorize, "seldevex", cts.Token);
        var session = anchor.Session;
        // Cancelling the token cancels the task and also closes the session.
        cts.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => aborted);
        // The session was closed too: the sheet no longer follows the browser.
        session!.Navigate(NSUrl.FromString("seldevex://oauth/callback?code=late")!);
        Assert.Equal(Authorize.AbsoluteUri, session.CurrentUrl!.AbsoluteString);

        var hidden = new AppleWebAuthenticationBroker(new InlineDispatcher(), anchor, () => false);
        // When the function given last returns false, AuthorizeAsync throws
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => hidden.AuthorizeAsync(Authorize, "seldevex", CancellationToken.None));
    }

    [Fact]
    public async Task NativeSignIn_ReturnsCredentialWithTrimmedName()
    {
        var anchor = new Anchor();
        var provider = new AppleNativeSignInProvider(new InlineDispatcher(), anchor);

        var result = provider.RequestCredentialAsync(CancellationToken.None);
        // The given name is trimmed, and a family name made only of whitespace becomes null.
        anchor.Controller!.Authorize(new ASAuthorizationAppleIdCredential(
            NSData.FromArray(Encoding.UTF8.GetBytes("id-token")),
            NSData.FromArray(Encoding.UTF8.GetBytes("auth-code")),
            new NSPersonNameComponents { GivenName = " Ada ", FamilyName = "  " }));

        var credential = await result;
        Assert.NotNull(credential);
        Assert.Equal("id-token", credential.IdentityToken);
        Assert.Equal("auth-code", credential.AuthorizationCode);
        Assert.Equal("Ada", credential.GivenName);
        Assert.Null(credential.FamilyName);
    }

    [Fact]
    public async Task NativeSignIn_CancelGivesNull_MissingCodeFails()
    {
        var anchor = new Anchor();
        var provider = new AppleNativeSignInProvider(new InlineDispatcher(), anchor);

        var canceled = provider.RequestCredentialAsync(CancellationToken.None);
        anchor.Controller!.Cancel();
        // User cancellation yields null rather than an exception.
        Assert.Null(await canceled);

        var incomplete = provider.RequestCredentialAsync(CancellationToken.None);
        anchor.Controller!.Authorize(new ASAuthorizationAppleIdCredential(
            NSData.FromArray(Encoding.UTF8.GetBytes("id-token")), NSData.FromArray([]), null));
        await Assert.ThrowsAsync<SeldevexAccountExternalSignInException>(() => incomplete);
    }
}
