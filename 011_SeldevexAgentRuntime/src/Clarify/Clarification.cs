using System.Collections.Generic;

namespace Seldevex.Agent.Runtime.Clarify;

/// <summary>
/// A question asked back when a request is ambiguous. Options holds the candidates, Suggested is an
/// optional preselected pick, and AllowsMany permits choosing more than one.
/// </summary>
public sealed record Clarification(
    System.Guid Id,
    int StepN,
    string Field,
    ClarificationKind Kind,
    string? SaidAs,
    IReadOnlyList<ClarificationOption> Options,
    bool AllowsMany,
    bool Searchable,
    bool AllowsNewAddress,
    ClarificationOption? Suggested)
{
    /// <summary>
    /// Optional narrowing query for the candidates.
    /// </summary>
    public string? Filter { get; init; }
}
