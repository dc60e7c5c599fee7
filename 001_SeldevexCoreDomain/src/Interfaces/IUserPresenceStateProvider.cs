namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Platform-supplied answers to the two questions the app can only learn from the OS.
/// </summary>
/// <remarks>
/// Threading: both methods are called from the sync coordinator's 30-second gate pump and
/// at moments where the caller may hold its lock, so an implementation must only read
/// already-subscribed OS state and never await or call out into the application model.
/// </remarks>
public interface IUserPresenceStateProvider
{
    /// <summary>
    /// True while the user is presenting. On macOS this subscribes to the distributed
    /// notification the Dock posts when Presentation Mode starts or stops — the only way to
    /// learn that a presentation ended, since release builds hold no screen-capture grant
    /// under which a window scan could see it. On Windows this wraps
    /// SHQueryUserNotificationState.
    /// </summary>
    bool IsPresenting();

    /// <summary>
    /// True when an OS quiet-time feature — Focus or Do Not Disturb — is active. Unlike a
    /// presentation this ends without any transition the gate can observe, so presence is
    /// re-read on the gate's 30-second clock while a notification is waiting.
    /// </summary>
    bool IsSystemQuietTimeActive();
}
