/*
 * Turns recurrence rule text into a structured rule and back, builds the text for named presets,
 * summarizes it for display and steps a due date to the next occurrence. Parse is the only route
 * from text to a rule, and it rejects anything it cannot round-trip, so Describe can fall back to
 * a custom label. A caller that creates the next task calls NextOccurrence on the current due date
 * and then stores the rule returned by ForNextOccurrence, which lowers the remaining count.
 * WeekdayCodes is indexed by DayOfWeek in both directions, by Parse and by ToRule.
 */
namespace Seldevex.Core.Domain.Models.Tasks;

/// <summary>
/// One recurrence rule: FREQ plus INTERVAL, BYDAY, BYMONTHDAY, BYMONTH and COUNT or UNTIL. Keys are matched
/// case-insensitively; anything unsupported - other frequencies, unknown keys, BYDAY outside weekly rules,
/// BYMONTH outside yearly rules - yields null, so such text is merely shown as Custom.
/// </summary>
public sealed partial record TaskRecurrenceRule(
    TaskRecurrenceFrequency Frequency,
    int Interval = 1,
    IReadOnlyList<DayOfWeek> Days = null,
    int? MonthDay = null,
    int? Count = null,
    DateTime? Until = null,
    int? Month = null)
{
    /// <summary>
    /// Sunday comes first so that a code's index equals its (int)DayOfWeek value: Parse casts the
    /// index, and ToRule indexes by the day.
    /// </summary>
    private static readonly string[] WeekdayCodes = new[] { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };
    private static readonly DayOfWeek[] WorkWeek =
    {
        DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday
    };

    /// <summary>
    /// Re-declaring each positional parameter as an init property that is initialised from it
    /// replaces the property the record would otherwise generate, while with-expressions and
    /// equality still use these properties.
    /// </summary>
    public TaskRecurrenceFrequency Frequency { get; init; } = Frequency;
    public int Interval { get; init; } = Interval;
    public IReadOnlyList<DayOfWeek> Days { get; init; } = Days;
    public int? MonthDay { get; init; } = MonthDay;
    public int? Count { get; init; } = Count;
    public DateTime? Until { get; init; } = Until;
    public int? Month { get; init; } = Month;
    /// <summary>
    /// Days may be null, for example from the monthly and yearly presets, so readers use WeekDays
    /// to get an empty list instead.
    /// </summary>
    public IReadOnlyList<DayOfWeek> WeekDays => Days ?? Array.Empty<DayOfWeek>();

    public static TaskRecurrenceRule Parse(string rule)
    {
        var normalized = TaskFields.NormalizeRecurrence(rule);

        if (normalized is null)
            return null;

        // Keys are case-insensitive, and a repeated key keeps its last value.
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Empty segments, such as one left by a trailing ';', are dropped; a segment without '='
        // rejects the whole rule.
        foreach (var part in normalized.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var pair = part.Split('=', 2, StringSplitOptions.TrimEntries);

            if (pair.Length is not 2)
                return null;

            properties[pair[0]] = pair[1];
        }

        TaskRecurrenceFrequency frequency;

        // A missing FREQ gives null here and falls to the default branch.
        switch (properties.GetValueOrDefault("FREQ")?.ToUpperInvariant())
        {
            case "DAILY": frequency = TaskRecurrenceFrequency.Daily; break;
            case "WEEKLY": frequency = TaskRecurrenceFrequency.Weekly; break;
            case "MONTHLY": frequency = TaskRecurrenceFrequency.Monthly; break;
            case "YEARLY": frequency = TaskRecurrenceFrequency.Yearly; break;
            default: return null;
        }

        // WKST is accepted but has no effect on the parsed rule.
        var known = new[] { "FREQ", "INTERVAL", "BYDAY", "BYMONTHDAY", "COUNT", "UNTIL", "WKST", "BYMONTH" };

        if (properties.Keys.Any(key => !known.Contains(key, StringComparer.OrdinalIgnoreCase)))
            return null;

        // A missing, non-numeric, zero or negative INTERVAL falls back to 1 instead of rejecting
        // the rule.
        var interval = properties.TryGetValue("INTERVAL", out var intervalText)
                       && int.TryParse(intervalText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var parsedInterval)
                       && parsedInterval > 0
            ? parsedInterval
            : 1;

        var days = new List<DayOfWeek>();

        if (properties.TryGetValue("BYDAY", out var daysText))
        {
            // Codes must match exactly, so a code with an ordinal prefix such as "1MO" rejects the
            // rule. Repeated days are kept here, and ToRule removes them.
            foreach (var code in daysText.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var index = Array.IndexOf(WeekdayCodes, code.ToUpperInvariant());

                if (index < 0)
                    return null;

                days.Add((DayOfWeek)index);
            }
        }

        // A value outside 1 to 31 is silently dropped and the rule still parses without it.
        int? monthDay = properties.TryGetValue("BYMONTHDAY", out var monthDayText)
                        && int.TryParse(monthDayText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var parsedMonthDay)
                        && parsedMonthDay is >= 1 and <= 31
            ? parsedMonthDay
            : null;

        int? count = properties.TryGetValue("COUNT", out var countText)
                     && int.TryParse(countText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var parsedCount)
                     && parsedCount > 0
            ? parsedCount
            : null;

        // Only the first eight characters are read, so a time part and zone suffix are ignored; an
        // unreadable UNTIL is dropped instead of rejecting the rule.
        DateTime? until = properties.TryGetValue("UNTIL", out var untilText)
                          && DateTime.TryParseExact(
                                 untilText.Length >= 8 ? untilText[..8] : untilText,
                                 "yyyyMMdd",
                                 System.Globalization.CultureInfo.InvariantCulture,
                                 System.Globalization.DateTimeStyles.None,
                                 out var parsedUntil)
            ? parsedUntil
            : null;

        // An invalid BYMONTH leaves month null, and the check below then rejects the rule.
        // BYMONTHDAY is handled differently, because an invalid value there is only dropped.
        int? month = properties.TryGetValue("BYMONTH", out var monthText)
                     && int.TryParse(monthText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var parsedMonth)
                     && parsedMonth is >= 1 and <= 12
            ? parsedMonth
            : null;

        // An empty BYDAY value yields no days, so it passes with any frequency.
        if ((days.Count > 0 && frequency is not TaskRecurrenceFrequency.Weekly)
            || (properties.ContainsKey("BYMONTH") && (month is null || frequency is not TaskRecurrenceFrequency.Yearly)))
        {
            return null;
        }

        return new TaskRecurrenceRule(frequency, interval, days, monthDay, count, until, month);
    }

    /// <summary>
    /// Writes the rule in canonical order, so one rule always has one string.
    /// </summary>
    public string ToRule()
    {
        // The enum name in upper case gives DAILY, WEEKLY, MONTHLY or YEARLY, which is the set
        // Parse accepts.
        var parts = new List<string> { $"FREQ={Frequency.ToString().ToUpperInvariant()}" };

        // An interval of 1, or any value below it, is omitted because Parse reads a missing
        // INTERVAL as 1.
        if (Interval > 1)
            parts.Add($"INTERVAL={Interval.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

        // Days are sorted Monday first: ((int)day + 6) % 7 maps Monday to 0 and Sunday to 6, so
        // {Sunday, Monday} is written as "MO,SU".
        if (WeekDays.Count > 0)
            parts.Add("BYDAY=" + string.Join(',', WeekDays.Distinct()
                .OrderBy(day => ((int)day + 6) % 7)
                .Select(day => WeekdayCodes[(int)day])));

        if (Month is int recurrenceMonth)
            parts.Add("BYMONTH=" + recurrenceMonth.ToString(System.Globalization.CultureInfo.InvariantCulture));

        if (MonthDay is int day)
            parts.Add("BYMONTHDAY=" + day.ToString(System.Globalization.CultureInfo.InvariantCulture));

        // When both are set, only COUNT is written and UNTIL is lost.
        if (Count is int count)
            parts.Add("COUNT=" + count.ToString(System.Globalization.CultureInfo.InvariantCulture));
        else if (Until is DateTime until)
            parts.Add("UNTIL=" + until.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));

        return string.Join(';', parts);
    }

    /// <summary>
    /// Rule strings for the named presets, anchored on the given date; an unknown preset yields null.
    /// </summary>
    public static string Preset(string preset, DateTime anchor)
        => preset switch
        {
            "daily" => new TaskRecurrenceRule(TaskRecurrenceFrequency.Daily).ToRule(),
            "weekdays" => new TaskRecurrenceRule(TaskRecurrenceFrequency.Weekly, 1, WorkWeek).ToRule(),
            "weekly" => new TaskRecurrenceRule(TaskRecurrenceFrequency.Weekly, 1, new[] { anchor.DayOfWeek }).ToRule(),
            "monthly" => new TaskRecurrenceRule(TaskRecurrenceFrequency.Monthly, 1, null, anchor.Day).ToRule(),
            "yearly" => new TaskRecurrenceRule(TaskRecurrenceFrequency.Yearly, 1, null, anchor.Day, null, null, anchor.Month).ToRule(),
            _ => null
        };

    /// <summary>
    /// Human-readable summary of a rule; an empty rule reads as the plain repeat label, and any rule this
    /// parser does not understand reads as Custom.
    /// </summary>
    public static string Describe(string rule, System.Globalization.CultureInfo culture = null)
    {
        // Blank text that normalizes to null means there is no recurrence, which is different from
        // text that cannot be parsed.
        if (TaskFields.NormalizeRecurrence(rule) is null)
            return Translator.ToDoPage_Repeat;

        var parsed = Parse(rule);

        if (parsed is null)
            return Translator.ToDoPage_RepeatCustom;

        var formatCulture = culture ?? System.Globalization.CultureInfo.CurrentCulture;

        if (parsed.IsWeekdays)
            return Translator.ToDoPage_RepeatEveryWeekday;

        // Days are ordered from the culture's first weekday. With Monday first, Sunday gets (0 - 1
        // + 7) % 7 = 6 and is listed last.
        var dayNames = string.Join(", ", parsed.WeekDays
            .OrderBy(day => ((int)day - (int)formatCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7)
            .Select(day => formatCulture.DateTimeFormat.GetAbbreviatedDayName(day)));

        // The summary covers only frequency, interval and weekdays; COUNT, UNTIL, BYMONTHDAY and
        // BYMONTH do not appear in it.
        return (parsed.Frequency, parsed.Interval) switch
        {
            (TaskRecurrenceFrequency.Daily, 1) => Translator.ToDoPage_RepeatEveryDay,
            (TaskRecurrenceFrequency.Daily, var n) => string.Format(Translator.ToDoPage_RepeatEveryNDays, n),
            (TaskRecurrenceFrequency.Weekly, 1) when dayNames.Length > 0 => string.Format(Translator.ToDoPage_RepeatEveryWeekOn, dayNames),
            (TaskRecurrenceFrequency.Weekly, 1) => Translator.ToDoPage_RepeatEveryWeek,
            (TaskRecurrenceFrequency.Weekly, var n) when dayNames.Length > 0 => string.Format(Translator.ToDoPage_RepeatEveryNWeeksOn, n, dayNames),
            (TaskRecurrenceFrequency.Weekly, var n) => string.Format(Translator.ToDoPage_RepeatEveryNWeeks, n),
            (TaskRecurrenceFrequency.Monthly, 1) => Translator.ToDoPage_RepeatEveryMonth,
            (TaskRecurrenceFrequency.Monthly, var n) => string.Format(Translator.ToDoPage_RepeatEveryNMonths, n),
            (TaskRecurrenceFrequency.Yearly, 1) => Translator.ToDoPage_RepeatEveryYear,
            (TaskRecurrenceFrequency.Yearly, var n) => string.Format(Translator.ToDoPage_RepeatEveryNYears, n),
            _ => Translator.ToDoPage_RepeatCustom
        };
    }

    /// <summary>
    /// The due date of the next occurrence, or null when the rule has nothing left after the supplied one.
    /// Count-limited rules that still have occurrences are advanced with <see cref="ForNextOccurrence"/>.
    /// </summary>
    public DateTime? NextOccurrence(DateTime currentDue)
    {
        // A count of 1 means the supplied occurrence is the last one.
        if (Count is 1)
            return null;

        // The time of day is discarded, so every result falls at midnight.
        var date = currentDue.Date;
        DateTime next;

        switch (Frequency)
        {
            case TaskRecurrenceFrequency.Daily:
                next = date.AddDays(Interval);
                break;
            case TaskRecurrenceFrequency.Weekly when WeekDays.Count > 0:
            {
                // Scan the days after the current due date, one interval cycle plus a week ahead, keeping the
                // first listed weekday whose Monday-anchored week falls on the interval grid
                var currentWeek = StartOfWeek(date);
                // Next starts equal to date and is used as a marker that no candidate was found.
                next = date;

                for (var offset = 1; offset <= 7 * Interval + 7; offset++)
                {
                    var candidate = date.AddDays(offset);
                    // Example: with INTERVAL=2, BYDAY=MO and a Monday due date, offset 7 lands one
                    // week apart and is skipped, and offset 14 lands two weeks apart and is
                    // chosen.
                    var weeksApart = (StartOfWeek(candidate) - currentWeek).Days / 7;

                    if (weeksApart % Interval == 0 && WeekDays.Contains(candidate.DayOfWeek))
                    {
                        next = candidate;
                        break;
                    }
                }

                if (next == date)
                    return null;

                break;
            }
            case TaskRecurrenceFrequency.Weekly:
                next = date.AddDays(7 * Interval);
                break;
            case TaskRecurrenceFrequency.Monthly:
                // The day is clamped to the month's length. With MonthDay 31, a step into a 30-day
                // month gives the 30th, and the month after that goes back to the 31st. Without
                // MonthDay, the current due day is reused, so a clamped 30 stays 30.
                var steppedMonth = date.AddMonths(Interval);
                next = new DateTime(
                    steppedMonth.Year,
                    steppedMonth.Month,
                    Math.Min(MonthDay ?? currentDue.Day, DateTime.DaysInMonth(steppedMonth.Year, steppedMonth.Month)));
                break;
            default:
            {
                // BYMONTH overrides the month of the current due date. A 29 February day clamps to
                // 28 in years that are not leap years.
                var year = date.Year + Interval;
                var occurrenceMonth = Month ?? date.Month;

                next = new DateTime(
                    year,
                    occurrenceMonth,
                    Math.Min(MonthDay ?? currentDue.Day, DateTime.DaysInMonth(year, occurrenceMonth)));
                break;
            }
        }

        // UNTIL is inclusive: a next date equal to the UNTIL date is still returned.
        return Until is DateTime until && next > until.Date ? null : next;
    }

    /// <summary>
    /// The recurrence to write once the occurrence whose due date <see cref="NextOccurrence"/> returned has
    /// been created: the shared count limit drops by one, saturating at 1 (the last occurrence). Rules
    /// without a COUNT return themselves, so callers use this unconditionally.
    /// </summary>
    public TaskRecurrenceRule ForNextOccurrence()
        => Count is int count
            ? this with { Count = Math.Max(1, count - 1) }
            : this;

    /// <summary>Monday of the week containing <paramref name="date"/> - the fixed anchor iCalendar's RRULE uses.</summary>
    private static DateTime StartOfWeek(DateTime date)
        => date.AddDays(-(((int)date.DayOfWeek + 6) % 7)).Date;
}
