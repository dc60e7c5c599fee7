namespace Seldevex.Mail.Api.Contracts.Store;

/// <summary>
/// Carries only the store ID key for the purchase being redeemed.
/// </summary>
public sealed record RedeemStorePurchaseRequest(string StoreIdKey);
