using System;
using System.Collections.Generic;

namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// Filter parameters for searching tasks.
/// </summary>
public sealed record TaskQuery(
    IReadOnlyList<Guid> ListIds,
    string? TitleWords,
    DateTime? DueFrom,
    DateTime? DueTo,
    bool Overdue,
    bool Important,
    bool MyDay,
    bool IncludeCompleted,
    int Limit,
    bool All)
{
    /// <summary>
    /// Empty sets every filter off, no list ids and a Limit of zero. Each access builds a new
    /// instance, so callers can derive from it with a with expression without sharing state.
    /// </summary>
    public static TaskQuery Empty => new([], null, null, null, false, false, false, false, 0, false);
}
