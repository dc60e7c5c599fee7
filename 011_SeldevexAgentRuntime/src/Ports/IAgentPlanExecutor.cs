using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Plan;

namespace Seldevex.Agent.Runtime.Ports;

/// <summary>
/// Executes a resolved plan.
/// </summary>
public interface IAgentPlanExecutor
{
    /// <summary>
    /// Progress, when given, reports each step outcome.
    /// </summary>
    Task<PlanOutcome> ExecuteAsync(ResolvedPlan plan, IProgress<StepOutcome>? progress, CancellationToken ct);
}
