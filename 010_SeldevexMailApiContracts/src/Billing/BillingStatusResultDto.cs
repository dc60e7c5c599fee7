namespace Seldevex.Mail.Api.Contracts.Billing;

/// <summary>
/// Combines the unlimited-accounts flag with the AI add-on subscription status.
/// </summary>
public sealed record BillingStatusResultDto(
    bool IsUnlimitedAccountsEnabled,
    AiPackBillingStatusDto AiPack);
