namespace Seldevex.Mail.Api.Contracts.Store;

/// <summary>
/// Result of redeeming a store purchase; reports whether unlimited accounts are now enabled.
/// </summary>
public sealed record StorePurchaseRedeemResultDto(bool IsUnlimitedAccountsEnabled);
