// Stand-in for AuthenticationServices' ASWebAuthenticationSession: the browser sheet is shown on
// the window that the presentation context provider hands out. The stand-in's browser is driven by
// hand: Navigate loads a URL, and a URL on the callback scheme ends the session with that URL, as
// Safari does; Cancel closes the sheet, which ends the session with the CanceledLogin error.
using AppKit;
using Foundation;

namespace AuthenticationServices;

public delegate void ASWebAuthenticationSessionCompletionHandler(NSUrl? callbackUrl, NSError? error);

public enum ASWebAuthenticationSessionErrorCode : long
{
    CanceledLogin = 1,
}

public static class ASWebAuthenticationSessionErrorCodeExtensions
{
    private static readonly NSString Domain = new("com.apple.AuthenticationServices.WebAuthenticationSession");

    public static NSString? GetDomain(this ASWebAuthenticationSessionErrorCode self) => Domain;
}

public interface IASWebAuthenticationPresentationContextProviding
{
    NSWindow GetPresentationAnchor(ASWebAuthenticationSession session);
}

public class ASWebAuthenticationSessionCallback : NSObject
{
    private ASWebAuthenticationSessionCallback(string customScheme)
    {
        CustomScheme = customScheme;
    }

    internal string CustomScheme { get; }

    public static ASWebAuthenticationSessionCallback Create(string customScheme) => new(customScheme);
}

public class ASWebAuthenticationSession : NSObject
{
    private readonly NSUrl _url;
    private readonly string? _callbackScheme;
    private readonly ASWebAuthenticationSessionCompletionHandler _completionHandler;
    private bool _started;
    private bool _finished;

    public ASWebAuthenticationSession(NSUrl url, string? callbackUrlScheme, ASWebAuthenticationSessionCompletionHandler completionHandler)
    {
        _url = url;
        _callbackScheme = callbackUrlScheme;
        _completionHandler = completionHandler;
    }

    public ASWebAuthenticationSession(NSUrl url, ASWebAuthenticationSessionCallback callback, ASWebAuthenticationSessionCompletionHandler completionHandler)
        : this(url, callback.CustomScheme, completionHandler)
    {
    }

    public IASWebAuthenticationPresentationContextProviding? PresentationContextProvider { get; set; }

    /// <summary>
    /// The page the sheet shows; the authorization URL once started.
    /// </summary>
    public NSUrl? CurrentUrl { get; private set; }

    /// <summary>
    /// Shows the sheet on the provider's window; false when the session already started or there
    /// is no window to show it on.
    /// </summary>
    public bool Start()
    {
        if (_started || _finished || PresentationContextProvider?.GetPresentationAnchor(this) is null)
        {
            return false;
        }
        _started = true;
        CurrentUrl = _url;
        return true;
    }

    /// <summary>
    /// Stand-in for the browser loading <paramref name="url"/>: a URL on the callback scheme ends
    /// the session with that URL.
    /// </summary>
    public void Navigate(NSUrl url)
    {
        if (!_started || _finished)
        {
            return;
        }
        CurrentUrl = url;
        if (string.Equals(url.Scheme, _callbackScheme, StringComparison.OrdinalIgnoreCase))
        {
            _finished = true;
            _completionHandler(url, null);
        }
    }

    public void Cancel()
    {
        if (!_started || _finished)
        {
            return;
        }
        _finished = true;
        _completionHandler(null, new NSError(
            ASWebAuthenticationSessionErrorCode.CanceledLogin.GetDomain()!,
            (nint)ASWebAuthenticationSessionErrorCode.CanceledLogin));
    }
}
