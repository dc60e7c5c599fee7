using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// The dates a calendar view shows, both ends inclusive. PrimaryDate is the date the view is about:
/// the first of the month for a month grid, today when the range holds it, else StartDate.
/// </summary>
public sealed record VisibleDateRange(CalendarDisplayType DisplayType, DateOnly StartDate, DateOnly EndDate, DateOnly PrimaryDate)
{
    public int DayCount => EndDate.DayNumber - StartDate.DayNumber + 1;

    public bool SpansSingleMonth => StartDate.Year == EndDate.Year && StartDate.Month == EndDate.Month;
}
