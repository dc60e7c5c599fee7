namespace Seldevex.Mail.Api.Contracts.Ai;

/// <summary>
/// Mail summary result returned to the client.
/// </summary>
public sealed record AiSummaryResultDto(string Text);
