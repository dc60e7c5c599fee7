namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// None means the sync succeeded.
/// </summary>
public enum BrainSyncProblem
{
    None,
    Offline,
    WrongPassword,
    InvalidServerCopy,
    TooLarge,
}
