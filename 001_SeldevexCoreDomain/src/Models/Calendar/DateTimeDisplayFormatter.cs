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

        // The bare day is the pattern's day with what stands beside it up to a space or the month
        // ("d.", "d日"); "%d" is a lone day, which would be read as the short date pattern.
        var dayStart = pattern.IndexOf('d');
        var dayEnd = dayStart;
        while (dayEnd < pattern.Length && pattern[dayEnd] is not (' ' or 'M')) dayEnd++;
        var dayFormat = dayEnd - dayStart == 1 ? "%d" : pattern[dayStart..dayEnd];
        bool dayFirst = dayStart < pattern.IndexOf('M');
        return dayFirst
            ? start.ToString(dayFormat, culture) + " - " + end.ToString(pattern, culture)
            : start.ToString(pattern, culture) + " - " + end.ToString(dayFormat, culture);
    }
}
