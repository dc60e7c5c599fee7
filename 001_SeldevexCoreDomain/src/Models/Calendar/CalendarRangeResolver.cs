using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// Turns a display type and an anchor date into the range of dates the view shows.
/// </summary>
public static class CalendarRangeResolver
{
    private const int DaysPerWeek = 7;
    private const int MonthRowCount = 6;

    public static VisibleDateRange Resolve(CalendarDisplayRequest request, CalendarSettings settings, DateOnly today)
    {
        var anchor = request.AnchorDate;
        DateOnly WeekStart(DateOnly date) => date.AddDays(-settings.GetWeekOffset(date.DayOfWeek));

        DateOnly start;
        DateOnly end;
        switch (request.DisplayType)
        {
            case CalendarDisplayType.Week:
                start = WeekStart(anchor);
                end = start.AddDays(DaysPerWeek - 1);
                break;
            case CalendarDisplayType.WorkWeek:
                start = WeekStart(anchor).AddDays(settings.GetWeekOffset(settings.WorkWeekStart));
                end = start.AddDays(Math.Max(1, settings.WorkWeekDayCount) - 1);
                break;
            case CalendarDisplayType.Month:
                // The grid starts on the week that holds the 1st and always shows six rows.
                var firstOfMonth = new DateOnly(anchor.Year, anchor.Month, 1);
                start = WeekStart(firstOfMonth);
                end = start.AddDays((MonthRowCount * DaysPerWeek) - 1);
                return new VisibleDateRange(request.DisplayType, start, end, firstOfMonth);
            default:
                start = anchor;
                end = anchor;
                break;
        }

        var primary = today >= start && today <= end ? today : start;
        return new VisibleDateRange(request.DisplayType, start, end, primary);
    }
}
