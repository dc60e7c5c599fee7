namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// One record carries every frame kind; Type selects which optional fields are set, and fields a
/// factory leaves out stay null.
/// </summary>
public sealed record AssistantServerFrame(
    string Type,
    TranscriptionMode? TranscriptionMode = null,
    string? Text = null,
    int? SttMs = null,
    string? Phase = null,
    AssistantReading? Reading = null,
    AssistantMetrics? Metrics = null,
    string? Code = null,
    string? Message = null)
{
    public static AssistantServerFrame Ready(TranscriptionMode mode)
        => new("ready", mode);

    public static AssistantServerFrame TranscriptDelta(string text)
        => new("transcript.delta", Text: text);

    public static AssistantServerFrame TranscriptPartial(string text)
        => new("transcript.partial", Text: text);

    /// <summary>
    /// SttMs travels only on the final transcript; delta and partial frames carry text alone.
    /// </summary>
    public static AssistantServerFrame TranscriptFinal(string text, int sttMs)
        => new("transcript.final", Text: text, SttMs: sttMs);

    public static AssistantServerFrame Status(string phase)
        => new("status", Phase: phase);

    /// <summary>
    /// Reading and usage arrive together in one frame, so a client gets both at once.
    /// </summary>
    public static AssistantServerFrame ReadingResult(AssistantReading reading, AssistantMetrics metrics)
        => new("reading", Reading: reading, Metrics: metrics);

    public static AssistantServerFrame Error(string code, string message)
        => new("error", Code: code, Message: message);
}
