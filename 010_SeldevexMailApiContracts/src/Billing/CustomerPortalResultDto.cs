namespace Seldevex.Mail.Api.Contracts.Billing;

/// <summary>
/// Link to the billing customer portal; carries only the URL.
/// </summary>
public sealed record CustomerPortalResultDto(string Url);
