namespace Seldevex.Mail.Api.Contracts.Billing;

/// <summary>
/// Checkout link that stops working at ExpiresAtUtc, which is an offset-aware timestamp.
/// </summary>
public sealed record CheckoutSessionResultDto(string Url, DateTimeOffset ExpiresAtUtc);
