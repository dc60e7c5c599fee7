/*
 * Turns a visible date range into header text in the culture supplied by the date context
 * provider, choosing the format by the range's length and display type.
 */
using System;

namespace Seldevex.Core.Domain.Models.Calendar;

public sealed class CalendarRangeTextFormatter : ICalendarRangeTextFormatter
{
    public string Format(VisibleDateRange range, IDateContextProvider dateContextProvider)
    {
        var culture = dateContextProvider.Culture;

        // Checked first, so any range of 28 days or more shows as a year-month label of
        // PrimaryDate, whatever its display type.
        if (range.DayCount >= 28)
        {
            return FormatMonth(range.PrimaryDate, culture);
        }

        // A single day uses the culture's month-day pattern.
        if (range.DayCount == 1 || range.DisplayType == Enums.CalendarDisplayType.Day)
        {
            return FormatDate(range.StartDate, culture);
        }

        if (range.SpansSingleMonth)
        {
            return DateTimeDisplayFormatter.FormatMonthDayRange(
                range.StartDate.ToDateTime(TimeOnly.MinValue),
                range.EndDate.ToDateTime(TimeOnly.MinValue),
                culture);
        }

        // A range that crosses a month boundary shows both ends in month-day form, joined by a
        // dash.
        return FormatDate(range.StartDate, culture) + " - " + FormatDate(range.EndDate, culture);
    }

    private static string FormatDate(DateOnly date, System.Globalization.CultureInfo culture)
    {
        return date.ToString(culture.DateTimeFormat.MonthDayPattern, culture);
    }

    private static string FormatMonth(DateOnly date, System.Globalization.CultureInfo culture)
    {
        return date.ToString(culture.DateTimeFormat.YearMonthPattern, culture);
    }
}
