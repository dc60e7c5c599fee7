namespace Seldevex.Core.Domain.Models.Intelligence;

/// <summary>
/// Local entitlement projection. The backend remains authoritative for protected operations.
/// </summary>
public enum SeldevexIntelligenceEntitlementState
{
    /// <summary>
    /// SignedOut is zero, so an unset projection reads as signed out.
    /// </summary>
    SignedOut,
    NoSubscription,
    Expired,
    Active,
    QuotaExhausted,
    Unavailable
}
