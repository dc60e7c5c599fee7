namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// How the server transcribes speech for a session, announced in the ready frame: streaming sends
/// transcript deltas as the person speaks, batch sends the final transcript only.
/// </summary>
public enum TranscriptionMode
{
    Streaming,
    Batch
}
