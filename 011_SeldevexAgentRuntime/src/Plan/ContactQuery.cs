using System;
using System.Collections.Generic;

namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// Filter parameters for the agent's contact search.
/// </summary>
public sealed record ContactQuery(
    string? NameWords,
    IReadOnlyList<string> Addresses,
    Guid? ListId,
    Guid? CategoryId,
    bool FavoritesOnly,
    int Limit)
{
    /// <summary>
    /// Empty has no name words, an empty address list, no list or category and a Limit of zero. A
    /// new instance is built on each access.
    /// </summary>
    public static ContactQuery Empty => new(null, [], null, null, false, 0);
}
