namespace Seldevex.Core.Services;

public interface IAppLockService
{
    bool IsLocked { get; }

    /// <summary>
    /// True while the lock refuses changes (mail, calendar and task actions).
    /// </summary>
    bool AreActionsRefused { get; }
}
