namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// The week layout the calendar views use.
/// </summary>
public sealed class CalendarSettings
{
    public DayOfWeek FirstDayOfWeek { get; init; }
    public DayOfWeek WorkWeekStart { get; init; }
    public int WorkWeekDayCount { get; init; }

    /// <summary>
    /// Days from the first day of the week to the given day, 0 to 6.
    /// </summary>
    public int GetWeekOffset(DayOfWeek day) => ((int)day - (int)FirstDayOfWeek + 7) % 7;
}
