using System;
using System.Collections.Generic;

namespace Seldevex.Agent.Runtime.Ports;

/// <summary>
/// Gives local time and user-specific calendar context.
/// </summary>
public interface IAgentClock
{
    DateTime LocalNow { get; }
    string TimeZoneId { get; }
    DayOfWeek WeekStart { get; }
    /// <summary>
    /// Null when no work day is set.
    /// </summary>
    TimeOnly? WorkDayStart { get; }
    TimeOnly? WorkDayEnd { get; }

    string UiCulture { get; }

    /// <summary>
    /// Languages the user is expected to speak or type.
    /// </summary>
    IReadOnlyList<string> ExpectedLanguages { get; }
}
