using System.Globalization;

namespace Seldevex.Core.Domain.Models.Calendar;

public static class DateTimeDisplayFormatter
{
    /// <summary>
    /// Formats days of one month in the culture's month-day pattern, writing the month once on the
    /// side the pattern puts it ("March 3 - 9", "3 - 9 March").
    /// </summary>
    public static string FormatMonthDayRange(DateTime start, DateTime end, CultureInfo culture)
    {
        var pattern = culture.DateTimeFormat.MonthDayPattern;

        // "%d" is the bare day; a lone "d" would be read as the short date pattern.
        var dayFormat = pattern.Contains("dd", StringComparison.Ordinal) ? "dd" : "%d";
        bool dayFirst = pattern.IndexOf('d') < pattern.IndexOf('M');
        return dayFirst
            ? start.ToString(dayFormat, culture) + " - " + end.ToString(pattern, culture)
            : start.ToString(pattern, culture) + " - " + end.ToString(dayFormat, culture);
    }
}
