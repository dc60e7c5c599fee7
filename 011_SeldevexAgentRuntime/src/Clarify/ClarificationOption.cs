using Seldevex.Agent.Runtime.Plan;

namespace Seldevex.Agent.Runtime.Clarify;

/// <summary>One candidate inside a clarification.</summary>
public sealed record ClarificationOption(
    string Key,
    string Title,
    string? Detail,
    string? Group,
    ItemRef Ref,
    double Score);
