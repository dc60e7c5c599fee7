/*
 * Record of two sign-in tokens plus optional given and family names.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public sealed record AppleSignInCredential(string IdentityToken, string AuthorizationCode, string? GivenName, string? FamilyName);
