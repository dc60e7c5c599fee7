namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// The full interpretation of one request: which steps, in what order, with
/// what risk, and whether the confirm card should interpose before execution.
/// </summary>
public sealed record ResolvedPlan(
    Guid Id,
    IReadOnlyList<ResolvedStep> Steps,
    string Gloss,
    double Confidence,
    bool MayHaveMisunderstood)
{
    /// <summary>
    /// Whether any step needs explicit confirmation before execution.
    /// Returns <c>true</c> when at least one step's
    /// <see cref="ResolvedStep.NeedsConfirmation"/> is <c>true</c>; the
    /// confirm card should interpose in that case.
    /// </summary>
    public bool NeedsConfirmation => Steps.Any(s => s.NeedsConfirmation);
}

/// <summary>
/// One step of a <see cref="ResolvedPlan"/>, carrying its index, action,
/// target, arguments, dependency, risk, and a human-readable gloss.
/// </summary>
/// <param name="N">Index of the step within the plan.</param>
/// <param name="Action">What this step does.</param>
/// <param name="Target">Which message, folder, category, or account to act on.</param>
/// <param name="Args">Arguments for this step.</param>
/// <param name="DependsOn">Index of the step that must complete before this one, or <c>null</c>.</param>
/// <param name="LinkPart">Link text for this step, or <c>null</c>.</param>
/// <param name="Risk">How risky the step is presumed to be.</param>
/// <param name="NeedsConfirmation">Whether the user must confirm before execution.</param>
/// <param name="Gloss">A human-readable description of the step.</param>
/// <param name="EstimatedCount">An estimate of how many items this step will touch, or <c>null</c>.</param>
/// <param name="Permanent">Whether the action permanently discards rather than moves to Trash.</param>
public sealed record ResolvedStep(
    int N,
    AgentAction Action,
    StepTarget Target,
    StepArgs Args,
    int? DependsOn,
    string? LinkPart,
    RiskLevel Risk,
    bool NeedsConfirmation,
    string Gloss,
    int? EstimatedCount,
    bool Permanent = false);
