using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// Pure formatting of reminder offsets, free of any platform dependency.
/// </summary>
public static class CalendarReminderFormatter
{
    /// <summary>
    /// Seconds in a single unit. Minutes == 60 is the smallest granularity.
    /// </summary>
    public static long GetUnitSeconds(CalendarReminderUnit unit) => unit switch
    {
        CalendarReminderUnit.Weeks => 604800L,
        CalendarReminderUnit.Days => 86400L,
        CalendarReminderUnit.Hours => 3600L,
        _ => 60L
    };

    /// <summary>
    /// Decomposes a signed reminder offset into its largest clean positive unit and amount.
    /// Weeks, then Days, then Hours are tried, and the value is only decomposed when it divides
    /// evenly into that unit; otherwise the amount stays in Minutes.
    /// </summary>
    public static (long Amount, CalendarReminderUnit Unit) Decompose(long offsetSeconds)
    {
        // The sign is dropped here, and Format re-applies it. Math.Abs throws OverflowException
        // for long.MinValue.
        long magnitudeSeconds = Math.Abs(offsetSeconds);
        // Sub-minute seconds are truncated, so 90 s becomes 1 minute and anything under 60 s
        // becomes 0, which formats as "at start".
        long magnitudeMinutes = magnitudeSeconds / GetUnitSeconds(CalendarReminderUnit.Minutes);
        if (magnitudeMinutes == 0)
        {
            return (0, CalendarReminderUnit.Minutes);
        }

        // Units are tried from largest to smallest, so 10080 minutes gives 1 week rather than 7
        // days. 2880 minutes gives 2 days, and 90 minutes stays 90 minutes.
        CalendarReminderUnit[] candidates =
        [
            CalendarReminderUnit.Weeks,
            CalendarReminderUnit.Days,
            CalendarReminderUnit.Hours
        ];

        foreach (var candidate in candidates)
        {
            long unitMinutes = GetUnitSeconds(candidate) / GetUnitSeconds(CalendarReminderUnit.Minutes);
            if (magnitudeMinutes % unitMinutes == 0)
            {
                return (magnitudeMinutes / unitMinutes, candidate);
            }
        }

        return (magnitudeMinutes, CalendarReminderUnit.Minutes);
    }

    /// <summary>
    /// The human-readable reminder label, method-aware. A zero amount is "at start", a negative
    /// offset becomes an "after start" phrase, and Email reminders are wrapped in the email format.
    /// </summary>
    public static string Format(long offsetSeconds, CalendarItemReminderType reminderType = CalendarItemReminderType.Popup)
    {
        var (amount, unit) = Decompose(offsetSeconds);
        // A zero amount takes precedence over the sign, so a small negative offset still reads "at
        // start".
        string amountPart = amount == 0
            ? Translator.CalendarReminder_AtStart
            : offsetSeconds < 0
                ? string.Format(Translator.CalendarReminder_AfterStartFormat, FormatAmount(amount, unit))
                : FormatAmount(amount, unit);

        return reminderType == CalendarItemReminderType.Email
            ? string.Format(Translator.CalendarReminder_EmailFormat, amountPart)
            : amountPart;
    }

    /// <summary>
    /// The amount string only (e.g. "15 minutes", "1 hour"), choosing the singular or plural
    /// resource by the count.
    /// </summary>
    public static string FormatAmount(long value, CalendarReminderUnit unit)
    {
        // The singular resource is used only when the value is exactly 1, so 0 and values above 1
        // use the plural.
        string template = unit switch
        {
            CalendarReminderUnit.Weeks => value == 1 ? Translator.CalendarReminder_WeekOption : Translator.CalendarReminder_WeeksOption,
            CalendarReminderUnit.Days => value == 1 ? Translator.CalendarReminder_DayOption : Translator.CalendarReminder_DaysOption,
            CalendarReminderUnit.Hours => value == 1 ? Translator.CalendarReminder_HourOption : Translator.CalendarReminder_HoursOption,
            _ => value == 1 ? Translator.CalendarReminder_MinuteOption : Translator.CalendarReminder_MinutesOption
        };

        return string.Format(template, value);
    }
}
