// Stand-in for AuthenticationServices' Sign in with Apple (ASAuthorizationAppleIdProvider,
// ASAuthorizationController and the Apple ID credential). PerformRequests shows the sheet on the
// window the presentation context provider hands out; the stand-in's sheet is answered by hand:
// Authorize completes with the given credential, Cancel with the Canceled error, each reported to
// the controller's delegate.
using AppKit;
using Foundation;

namespace AuthenticationServices;

public enum ASAuthorizationScope
{
    FullName,
    Email,
}

public enum ASAuthorizationError : long
{
    Canceled = 1001,
    NotHandled = 1003,
}

public static class ASAuthorizationErrorExtensions
{
    private static readonly NSString Domain = new("com.apple.AuthenticationServices.AuthorizationError");

    public static NSString? GetDomain(this ASAuthorizationError self) => Domain;
}

public interface IASAuthorizationControllerPresentationContextProviding
{
    NSWindow GetPresentationAnchor(ASAuthorizationController controller);
}

public class ASAuthorizationRequest : NSObject
{
}

public class ASAuthorizationAppleIdRequest : ASAuthorizationRequest
{
    internal ASAuthorizationAppleIdRequest()
    {
    }

    public ASAuthorizationScope[]? RequestedScopes { get; set; }
}

public class ASAuthorizationAppleIdProvider : NSObject
{
    public ASAuthorizationAppleIdRequest CreateRequest() => new();
}

public class ASAuthorizationAppleIdCredential : NSObject
{
    /// <summary>
    /// Stand-in: the credential that Apple's sheet returns.
    /// </summary>
    public ASAuthorizationAppleIdCredential(NSData? identityToken, NSData? authorizationCode, NSPersonNameComponents? fullName)
    {
        IdentityToken = identityToken;
        AuthorizationCode = authorizationCode;
        FullName = fullName;
    }

    public NSData? IdentityToken { get; }

    public NSData? AuthorizationCode { get; }

    public NSPersonNameComponents? FullName { get; }
}

public class ASAuthorization : NSObject
{
    private readonly NSObject _credential;

    internal ASAuthorization(NSObject credential)
    {
        _credential = credential;
    }

    public T? GetCredential<T>() where T : NSObject => _credential as T;
}

public class ASAuthorizationControllerDelegate : NSObject
{
    public virtual void DidComplete(ASAuthorizationController controller, ASAuthorization authorization)
    {
    }

    public virtual void DidComplete(ASAuthorizationController controller, NSError error)
    {
    }
}

public class ASAuthorizationController : NSObject
{
    private bool _presented;

    public ASAuthorizationController(ASAuthorizationRequest[] authorizationRequests)
    {
    }

    public ASAuthorizationControllerDelegate? Delegate { get; set; }

    public IASAuthorizationControllerPresentationContextProviding? PresentationContextProvider { get; set; }

    /// <summary>
    /// Shows the sheet; without a window to show it on, the delegate gets the NotHandled error.
    /// </summary>
    public void PerformRequests()
    {
        if (PresentationContextProvider?.GetPresentationAnchor(this) is null)
        {
            Fail(ASAuthorizationError.NotHandled);
            return;
        }
        _presented = true;
    }

    /// <summary>
    /// Stand-in for the user signing in on the sheet.
    /// </summary>
    public void Authorize(ASAuthorizationAppleIdCredential credential)
    {
        if (!_presented)
        {
            return;
        }
        _presented = false;
        Delegate?.DidComplete(this, new ASAuthorization(credential));
    }

    public void Cancel()
    {
        if (!_presented)
        {
            return;
        }
        _presented = false;
        Fail(ASAuthorizationError.Canceled);
    }

    private void Fail(ASAuthorizationError code)
        => Delegate?.DidComplete(this, new NSError(code.GetDomain()!, (nint)code));
}
