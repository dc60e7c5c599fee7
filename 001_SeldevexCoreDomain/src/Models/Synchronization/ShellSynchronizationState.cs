namespace Seldevex.Core.Domain.Models.Synchronization;

/// <summary>
/// Immutable snapshot of the global sync-shell busy state.
/// </summary>
public readonly record struct ShellSynchronizationState(
    bool IsSynchronizing,
    bool IsIndeterminate,
    double ProgressPercentage)
{
    /// <summary>
    /// Resting value shared by every reader: not busy, determinate, and zero percent progress.
    /// </summary>
    public static ShellSynchronizationState Idle { get; } = new(false, false, 0);
}
