namespace Seldevex.Core.Domain.Models.Accounts;

public static class SeldevexAccountExternalAuth
{
    private const string CallbackScheme = "seldevex";
    private const string CallbackHost = "auth-complete";

    /// <summary>
    /// True for an absolute seldevex://auth-complete/... uri, the app's sign-in callback.
    /// </summary>
    public static bool IsCallback(Uri? uri)
        => uri is not null
           && uri.IsAbsoluteUri
           && string.Equals(uri.Scheme, CallbackScheme, StringComparison.OrdinalIgnoreCase)
           && string.Equals(uri.Host, CallbackHost, StringComparison.OrdinalIgnoreCase);
}
