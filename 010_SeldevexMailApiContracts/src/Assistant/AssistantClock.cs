using System;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// Caller's local-clock + timezone snapshot. The tzdb id is required so the
/// assistant can compute "today"/"this week" themselves (zone offsets, DST).
/// </summary>
public sealed record AssistantClock(
    DateTime LocalNow,
    string TimeZoneId,
    DayOfWeek WeekStart = DayOfWeek.Monday,
    TimeOnly? WorkDayStart = null,
    TimeOnly? WorkDayEnd = null);
