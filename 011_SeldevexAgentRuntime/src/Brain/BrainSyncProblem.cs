namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// None means the sync succeeded.
/// </summary>
public enum BrainSyncProblem
{
    /// <summary>
    /// Load resets any stored problem except WrongPassword to None, so only that one survives a
    /// restart.
    /// </summary>
    None,
    /// <summary>Network or server unreachable.</summary>
    Offline,

    /// <summary>The server copy exists but this device does not have its password.</summary>
    WrongPassword,

    /// <summary>The server copy is invalid or failed authentication.</summary>
    InvalidServerCopy,

    /// <summary>The Brain is past the stored-blob limit.</summary>
    TooLarge,
}
