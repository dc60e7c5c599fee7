namespace Seldevex.Core.Domain.Models.Voice;

/// <summary>
/// Platform outcome of the one-session microphone authorization check. Unavailable means Seldevex could
/// not actually determine the permission state and must not claim the user denied access.
/// </summary>
public enum MicrophoneAccess
{
    Allowed,
    Denied,
    /// <summary>
    /// NoDevice means no microphone exists, not that permission was refused.
    /// </summary>
    NoDevice,
    Unavailable,
    /// <summary>
    /// Failed means the capture could not be started although access was not refused.
    /// </summary>
    Failed
}
