/*
 * Store purchase state: purchased, pending or cancelled.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public enum AppStorePurchaseStatus
{
    Purchased,
    Pending,
    Cancelled
}
