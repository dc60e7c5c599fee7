namespace Seldevex.Core.Domain.Models.Voice;

/// <summary>
/// Seldevex-owned voice failures. Platform SDK codes remain diagnostics; backend intent outcomes remain
/// stable protocol values.
/// </summary>
public static class VoiceClientErrorCodes
{
    /// <summary>
    /// The SELDEVEX_VOICE_ prefix keeps these apart from platform SDK codes and backend outcomes.
    /// </summary>
    public const string AccessDenied = "SELDEVEX_VOICE_ACCESS_DENIED";
    public const string ConnectionLost = "SELDEVEX_VOICE_CONNECTION_LOST";
    public const string InvalidFrame = "SELDEVEX_VOICE_INVALID_FRAME";
}
