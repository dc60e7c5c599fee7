namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// Type tags for stream frames. Dotted names group the transcript frames under a shared
/// "transcript." prefix.
/// </summary>
public static class AssistantFrameTypes
{
    public const string Start = "start";
    public const string Commit = "commit";
    public const string Text = "text";
    public const string Ready = "ready";
    /// <summary>
    /// The dots are part of the value, so match the whole string rather than splitting it.
    /// </summary>
    public const string TranscriptDelta = "transcript.delta";
    public const string TranscriptPartial = "transcript.partial";
    public const string TranscriptFinal = "transcript.final";
    public const string Status = "status";
    public const string Reading = "reading";
    public const string Error = "error";
}

/// <summary>
/// Error codes carried by error frames, written in snake_case unlike the frame types.
/// </summary>
public static class AssistantErrorCodes
{
    public const string ProtocolViolation = "protocol_violation";
    public const string TranscriptionFailed = "transcription_failed";
    public const string ReaderFailed = "reader_failed";
    public const string Timeout = "timeout";
    public const string Superseded = "superseded";
    public const string Cancelled = "cancelled";
    public const string QuotaExceeded = "quota_exceeded";
    /// <summary>
    /// Kept separate from QuotaExceeded so the voice limit can be told apart from the general one.
    /// </summary>
    public const string VoiceQuotaExceeded = "voice_quota_exceeded";
}
