namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// VoiceRemaining is optional and defaults to null when not supplied.
/// </summary>
public sealed record AssistantMetrics(
    int SttMs,
    int ReadMs,
    int InputTokens,
    int OutputTokens,
    int CacheReadTokens,
    int QuotaRemaining,
    int? VoiceRemaining = null);
