using System.Collections.Generic;

namespace Seldevex.Agent.Runtime.Clarify;

/// <summary>
/// What the UI hands back for a clarification question. <c>Keys</c> are the
/// option keys the user ticked, in the order given; <c>Cancelled</c> is set
/// when the user dismissed the card.
/// </summary>
public sealed record ClarificationAnswer(
    Guid Id,
    IReadOnlyList<string> Keys,
    string? NewAddress = null,
    bool Cancelled = false)
{
    /// <summary>
    /// Keys keep the order passed in; with no keys this is an empty pick and is not treated as
    /// cancelled.
    /// </summary>
    public static ClarificationAnswer Pick(Guid id, params string[] keys) => new(id, keys);

    /// <summary>
    /// A cancelled answer always carries no keys, so readers can check Cancelled alone.
    /// </summary>
    public static ClarificationAnswer Cancel(Guid id) => new(id, [], Cancelled: true);
}
