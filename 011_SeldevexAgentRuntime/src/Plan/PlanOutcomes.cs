using System;
using System.Collections.Generic;

namespace Seldevex.Agent.Runtime.Plan;

public sealed record StepOutcome(int N, StepStatus Status, IReadOnlyList<ItemRef> Touched, string? Detail = null);

public sealed record PlanOutcome(Guid PlanId, IReadOnlyList<StepOutcome> Steps);

/// <summary>
/// AcceptedSteps holds step numbers N from the draft, not list indexes.
/// </summary>
public sealed record PlanConfirmation(Guid PlanId, IReadOnlyList<int> AcceptedSteps);
