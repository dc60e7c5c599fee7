namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Browser is zero, so an unset option defaults to browser sign-in.
/// </summary>
public enum ImapSignInOptionKind
{
    /// <summary>The provider opens BrowserUrl and redirects back to a Seldevex-owned callback.</summary>
    Browser,

    /// <summary>A run-specific app password from the same provider.</summary>
    AppPassword,

    /// <summary>Direct username/password authentication.</summary>
    AccountPassword
}
