namespace Seldevex.Core.Domain.Enums;

/// <summary>
/// How the account signs in to its IMAP server: with its password, or with an OAuth 2.0 token.
/// </summary>
public enum ImapAuthenticationMethod
{
    NormalPassword,
    OAuth2,
}
