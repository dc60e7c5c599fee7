using System;

namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// A free time to find: the window From..To, how many minutes are needed, whether the latest fit is
/// wanted rather than the earliest, whether working hours bound each day, and the start found, if any.
/// </summary>
public sealed record SlotRequest(
    DateTime From,
    DateTime To,
    int Minutes,
    bool Latest,
    bool WithinWorkingHours,
    DateTime? Suggested);
