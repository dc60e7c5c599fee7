namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Separates stored mail server passwords from Seldevex account tokens.
/// </summary>
public enum StoredCredentialKind
{
    MailServerPasswords,
    SeldevexAccountTokens
}
