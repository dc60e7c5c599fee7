namespace Seldevex.Core.Domain.Models.Authorization;

public static class OAuthScopes
{
    /// <summary>
    /// Splits an OAuth scope string (RFC 6749: space-delimited) into its scopes. Null or blank
    /// text gives none.
    /// </summary>
    public static string[] Split(string? scopes)
        => string.IsNullOrWhiteSpace(scopes)
            ? []
            : scopes.Split(' ', StringSplitOptions.RemoveEmptyEntries);
}
