namespace Seldevex.Mail.Api.Contracts.Billing;

/// <summary>
/// Period dates are nullable and may be absent; Source defaults to null when not given.
/// </summary>
public sealed record AiPackBillingStatusDto(
    string Status,
    bool HasAccess,
    DateTimeOffset? CurrentPeriodStartUtc,
    DateTimeOffset? CurrentPeriodEndUtc,
    DateTimeOffset? RenewsAtUtc,
    bool CancelAtPeriodEnd,
    string? Source = null);
