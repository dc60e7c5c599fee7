namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// The outcome of one plan step.
/// </summary>
public enum StepStatus
{
    Done,
    NothingMatched,
    Failed,
    Skipped,
    Cancelled,
}
