namespace Seldevex.Mail.Api.Contracts.Billing;

/// <summary>
/// ProductCode is nullable, so a request may omit the product entirely.
/// </summary>
public sealed record CreateCheckoutSessionRequest(string? ProductCode);
