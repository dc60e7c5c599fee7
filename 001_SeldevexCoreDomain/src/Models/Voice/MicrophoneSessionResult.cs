namespace Seldevex.Core.Domain.Models.Voice;

/// <summary>
/// The outcome of starting a microphone session; Session is the running capture or monitor, and
/// disposing it stops it.
/// </summary>
public sealed record MicrophoneSessionResult(MicrophoneAccess Access, IDisposable? Session)
{
    public static MicrophoneSessionResult Failed(MicrophoneAccess access) => new(access, null);
}
