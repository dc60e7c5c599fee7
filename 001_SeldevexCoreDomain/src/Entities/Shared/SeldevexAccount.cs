namespace Seldevex.Core.Domain.Entities.Shared;

/// <summary>
/// The Seldevex account that ISeldevexAccountProfileService reports as active.
/// </summary>
public class SeldevexAccount
{
    /// <summary>
    /// Set when the server ended the account's session; the account then counts as signed out.
    /// </summary>
    public DateTime? SessionInvalidatedUtc { get; set; }
}
