/*
 * Outcome of a purchase refresh: refreshed, pending, sign-in required or failed.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public enum SeldevexPurchaseRefreshOutcome
{
    Refreshed,
    Pending,
    SignInRequired,
    Failed
}
