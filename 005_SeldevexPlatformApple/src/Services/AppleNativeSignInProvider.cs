using System;
using System.Threading;
using System.Threading.Tasks;
using AuthenticationServices;
using Foundation;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Accounts;
namespace Seldevex.Platform.Apple.Services;
/// <summary>
/// Requests an Apple ID credential through the native Sign in with Apple sheet.
/// </summary>
public sealed class AppleNativeSignInProvider : IAppleNativeSignInProvider
{
    private readonly IDispatcher dispatcher;
    private readonly IASAuthorizationControllerPresentationContextProviding anchor;
    public AppleNativeSignInProvider(IDispatcher dispatcher, IASAuthorizationControllerPresentationContextProviding anchor)
    {
        this.dispatcher = dispatcher;
        this.anchor = anchor;
    }
    public async Task<AppleSignInCredential?> RequestCredentialAsync(CancellationToken cancellationToken)
    {
        // Continuations run asynchronously so that awaiting code does not resume inside the native
        // delegate callback on the UI thread.
        var completion = new TaskCompletionSource<AppleSignInCredential?>(TaskCreationOptions.RunContinuationsAsynchronously);
        ASAuthorizationController? controller = null;
        Completion? handler = null;
        // The native request is built and performed on the UI thread; the await ends once the
        // request starts, not when the user finishes.
        await dispatcher.ExecuteOnUIThread(() =>
        {
            if (cancellationToken.IsCancellationRequested)
            {
                completion.TrySetCanceled(cancellationToken);
                return;
            }
            var request = new ASAuthorizationAppleIdProvider().CreateRequest();
            request.RequestedScopes =
            [
                ASAuthorizationScope.Email,
                ASAuthorizationScope.FullName
            ];
            handler = new Completion(completion);
            controller = new ASAuthorizationController([request])
            {
                Delegate = handler,
                PresentationContextProvider = anchor
            };
            controller.PerformRequests();
        }).ConfigureAwait(false);
        // Registered only after the UI-thread step, so a token cancelled earlier is caught by the
        // check inside that step instead; TrySet* makes a late cancel after a result a no-op.
        using var cancellationRegistration = cancellationToken.Register(() => completion.TrySetCanceled(cancellationToken));
        try
        {
            return await completion.Task.ConfigureAwait(false);
        }
        finally
        {
            // The controller and its delegate live only in locals, so this keeps them reachable
            // until the sheet reports back; otherwise they could be collected while the sheet is
            // still showing.
            GC.KeepAlive(controller);
            GC.KeepAlive(handler);
        }
    }
    internal sealed class Completion : ASAuthorizationControllerDelegate
    {
        private readonly TaskCompletionSource<AppleSignInCredential?> completion;
        public Completion(TaskCompletionSource<AppleSignInCredential?> completion)
        {
            this.completion = completion;
        }
        public override void DidComplete(ASAuthorizationController controller, ASAuthorization authorization)
        {
            if (authorization.GetCredential<ASAuthorizationAppleIdCredential>() is not { } credential)
            {
                completion.TrySetException(new SeldevexAccountExternalSignInException(
                    "EXTERNAL_LOGIN_INVALID",
                    "Apple returned no Apple ID credential."));
                return;
            }
            // Both token and code are required; empty data or all-whitespace text counts as absent
            // and fails the sign-in.
            var identityToken = Utf8(credential.IdentityToken);
            var authorizationCode = Utf8(credential.AuthorizationCode);
            if (identityToken is null || authorizationCode is null)
            {
                completion.TrySetException(new SeldevexAccountExternalSignInException(
                    "EXTERNAL_LOGIN_INVALID",
                    "Apple returned no identity token or authorization code."));
                return;
            }
            // Apple may omit the name, so each part is trimmed and becomes null when missing or
            // blank.
            var name = credential.FullName;
            completion.TrySetResult(new AppleSignInCredential(
                identityToken,
                authorizationCode,
                Clean(name?.GivenName),
                Clean(name?.FamilyName)));
        }
        public override void DidComplete(ASAuthorizationController controller, NSError error)
        {
            // A user cancel is matched on both error domain and code and becomes a null result
            // rather than an exception; any other error is raised with its code.
            if (error.Domain == ASAuthorizationError.Canceled.GetDomain()?.ToString() &&
                error.Code == (nint)ASAuthorizationError.Canceled)
            {
                completion.TrySetResult(null);
                return;
            }
            completion.TrySetException(new SeldevexAccountExternalSignInException(
                "SELDEVEX_EXTERNAL_SIGN_IN_FAILED",
                $"{error.LocalizedDescription} ({error.Code})"));
        }
        private static string? Utf8(NSData? data)
        {
            if (data is null || data.Length == 0) return null;
            var value = System.Text.Encoding.UTF8.GetString(data.ToArray());
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }
        private static string? Clean(string? value)
            => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
