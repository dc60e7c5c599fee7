using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// One resolution candidate. A folder is resolved by NAME — the model never holds a GUID and is never
/// asked one. An account is resolved by name or address. An event title spans every provider account
/// and folder. An ambiguous <see cref="ItemRef"/> is exactly the set ordinal clarification lists.
/// </summary>
public sealed record Candidate(ItemRef Ref, string Title, string Detail, string Group, double Score, bool Exact)
{
    /// <summary>
    /// Copies the candidate as-is into a clarification option; the ref key doubles as the option
    /// key, so duplicate keys are expected to be merged before this.
    /// </summary>
    public ClarificationOption ToOption() => new(Ref.Key, Title, Detail, Group, Ref, Score);
}
