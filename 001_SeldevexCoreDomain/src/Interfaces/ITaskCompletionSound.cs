namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Plays a subtle sound when a task is completed.
/// Platform-specific: Mac uses NSSound beep before app startup.
/// </summary>
public interface ITaskCompletionSound
{
    /// <summary>
    /// Play returns void, so callers cannot wait on playback.
    /// </summary>
    void Play();
}
