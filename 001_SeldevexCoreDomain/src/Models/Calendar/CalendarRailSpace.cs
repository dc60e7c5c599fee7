/*
 * Maps each calendar display type onto an integer rail of units and converts between units, dates
 * and navigation periods. Create builds an immutable instance whose unit layout depends only on
 * the display type, the week start, the work week offset and the work week length, and
 * HasSameUnits compares exactly those. Units become dates through GetUnitStartDate and
 * GetUnitDates, and dates return to units through GetUnitIndex. The snap, period and move methods
 * pick resting units, and GetAnchorDate turns one back into a date that ToVisibleRange hands to
 * CalendarRangeResolver.
 */
using System;
using System.Collections.Generic;
using SeldevexCalendarDisplayType = Seldevex.Core.Domain.Enums.CalendarDisplayType;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// One-dimensional, deterministic source geometry belonging to a calendar display type.
/// Every public coordinate is an absolute zero-based unit index. Week and WorkWeek units
/// are day numbers; Month units are visible row numbers. Neither rail state nor anchor
/// today nor actual event dates participate in unit allocation, so moving time never
/// changes data source identity.
/// </summary>
public sealed class CalendarRailSpace
{
    private const int DaysPerWeek = 7;
    private const int MonthRowCount = 6;

    private readonly int _weekStartDayNumber;
    private readonly int _workWeekOffset;
    private readonly int _workWeekDayCount;

    private CalendarRailSpace(SeldevexCalendarDisplayType displayType, CalendarSettings settings)
    {
        DisplayType = displayType;
        Settings = settings;
        // Only Month runs vertically, so DatesPerUnit is 7 for Month rows and 1 for every other
        // type.
        Axis = displayType == SeldevexCalendarDisplayType.Month
            ? CalendarRailAxis.Vertical
            : CalendarRailAxis.Horizontal;
        // Day number 0 (0001-01-01) is a Monday, so for DayOfWeek values subtracting one modulo 7
        // gives the first non-negative day number on the configured weekday: Monday (1) gives 0
        // and Sunday (0) gives 6. Every week row starts at this number plus a multiple of 7.
        _weekStartDayNumber = ((int)settings.FirstDayOfWeek - 1 + DaysPerWeek) % DaysPerWeek;
        // Added to each week start to reach the first work day; GetWorkDayNumber and
        // GetWorkDayUnit both rely on it.
        _workWeekOffset = settings.GetWeekOffset(settings.WorkWeekStart);
        // Clamped to at least 1 so the work-week divisions in FloorDivide and Mod never divide by
        // zero.
        _workWeekDayCount = Math.Max(1, settings.WorkWeekDayCount);

        // Unknown display types fall back to a single visible unit.
        VisibleUnitCount = displayType switch
        {
            SeldevexCalendarDisplayType.Day     => 1,
            SeldevexCalendarDisplayType.WorkWeek => _workWeekDayCount,
            SeldevexCalendarDisplayType.Week    => 7,
            SeldevexCalendarDisplayType.Month   => MonthRowCount,
            _ => 1
        };
    }

    public SeldevexCalendarDisplayType DisplayType { get; }
    public CalendarSettings Settings { get; }
    public CalendarRailAxis Axis { get; }
    public int VisibleUnitCount { get; }
    public int DatesPerUnit => Axis == CalendarRailAxis.Vertical ? DaysPerWeek : 1;

    public static CalendarRailSpace Create(SeldevexCalendarDisplayType displayType, CalendarSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return new CalendarRailSpace(displayType, settings);
    }

    /// <summary>
    /// Compares only the fields that decide which date a unit means, so settings that differ
    /// elsewhere still count as the same units; other must not be null.
    /// </summary>
    public bool HasSameUnits(CalendarRailSpace other) => other.DisplayType == DisplayType &&
        other._weekStartDayNumber == _weekStartDayNumber &&
        other._workWeekOffset == _workWeekOffset &&
        other._workWeekDayCount == _workWeekDayCount;

    /// <summary>
    /// Day and Week units are already day numbers. For WorkWeek with week start 0, offset 0 and
    /// five days, unit 7 is week 1, position 2, which gives day number 7 + 0 + 2 = 9.
    /// </summary>
    public DateOnly GetUnitStartDate(int unit) => DisplayType switch
    {
        SeldevexCalendarDisplayType.WorkWeek => DateOnly.FromDayNumber(GetWorkDayNumber(unit)),
        SeldevexCalendarDisplayType.Month => DateOnly.FromDayNumber(GetWeekStartDayNumber(unit)),
        _ => DateOnly.FromDayNumber(unit)
    };

    public IReadOnlyList<DateOnly> GetUnitDates(int unit)
    {
        var start = GetUnitStartDate(unit);
        if (Axis == CalendarRailAxis.Horizontal)
        {
            return [start];
        }

        // A Month row expands to seven consecutive dates beginning at the row's start.
        var dates = new DateOnly[DaysPerWeek];
        for (int dayOffset = 0; dayOffset < DaysPerWeek; dayOffset++)
        {
            dates[dayOffset] = start.AddDays(dayOffset);
        }

        return dates;
    }

    public IReadOnlyList<DateOnly> GetViewportDates(int firstUnit)
    {
        // In Month view this yields 6 × 7 = 42 dates, in unit order.
        var dates = new List<DateOnly>(VisibleUnitCount * DatesPerUnit);
        for (int unit = firstUnit; unit < firstUnit + VisibleUnitCount; unit++)
        {
            dates.AddRange(GetUnitDates(unit));
        }

        return dates;
    }

    /// <summary>
    /// Inverse of GetUnitStartDate; for WorkWeek, a day off maps to a neighbouring work unit.
    /// </summary>
    public int GetUnitIndex(DateOnly date) => DisplayType switch
    {
        SeldevexCalendarDisplayType.WorkWeek => GetWorkDayUnit(date.DayNumber),
        SeldevexCalendarDisplayType.Month => GetWeekIndex(date.DayNumber),
        _ => date.DayNumber
    };

    /// <summary>
    /// Whether a unit is the canonical resting boundary for its display type.
    /// Week units begin on the configured first day; WorkWeek units on the first
    /// work day of a work week; only month rows containing a month's first day are canonical.
    /// </summary>
    public bool IsSnapUnit(int unit) => DisplayType switch
    {
        SeldevexCalendarDisplayType.Day => true,
        SeldevexCalendarDisplayType.Week => (unit - _weekStartDayNumber) % DaysPerWeek == 0,
        SeldevexCalendarDisplayType.WorkWeek => Mod(unit, _workWeekDayCount) == 0,
        SeldevexCalendarDisplayType.Month => RowContainsFirstOfMonth(unit),
        _ => true
    };

    /// <summary>
    /// Steps one unit at a time. For Week this ends within six steps and for WorkWeek within the
    /// work week length. For Month it ends within a few rows, because every month's first day falls
    /// in some row.
    /// </summary>
    public int SnapAtOrBefore(int unit)
    {
        while (!IsSnapUnit(unit))
        {
            unit--;
        }

        return unit;
    }

    public int SnapAtOrAfter(int unit)
    {
        while (!IsSnapUnit(unit))
        {
            unit++;
        }

        return unit;
    }

    /// <summary>
    /// Month starts at the row holding the anchor month's first day, and WorkWeek at the first work
    /// unit of the anchor's calendar week. Week snaps back to the configured first day: with week
    /// start 0, day number 10 snaps to 7.
    /// </summary>
    public int GetPeriodStartUnit(DateOnly anchorDate) => DisplayType switch
    {
        SeldevexCalendarDisplayType.Month => GetWeekIndex(new DateOnly(anchorDate.Year, anchorDate.Month, 1).DayNumber),
        SeldevexCalendarDisplayType.WorkWeek => GetWeekIndex(anchorDate.DayNumber) * _workWeekDayCount,
        SeldevexCalendarDisplayType.Week => SnapAtOrBefore(anchorDate.DayNumber),
        _ => anchorDate.DayNumber
    };

    public int MovePeriod(int snapUnit, int direction)
    {
        if (direction == 0)
        {
            return snapUnit;
        }

        // Only the sign of direction counts, so a larger step still moves a single period.
        int sign = Math.Sign(direction);
        // Day, Week and WorkWeek move by fixed strides. Month searches from the neighbouring row,
        // so the current snap row itself is skipped.
        return DisplayType switch
        {
            SeldevexCalendarDisplayType.Day => snapUnit + sign,
            SeldevexCalendarDisplayType.Week => snapUnit + (DaysPerWeek * sign),
            SeldevexCalendarDisplayType.WorkWeek => snapUnit + (_workWeekDayCount * sign),
            _ when sign < 0 => SnapAtOrBefore(snapUnit - 1),
            _ => SnapAtOrAfter(snapUnit + 1)
        };
    }

    public DateOnly GetAnchorDate(int snapUnit)
    {
        if (DisplayType != SeldevexCalendarDisplayType.Month)
        {
            return GetUnitStartDate(snapUnit);
        }

        // A seven-day row holds at most one first-of-month, and that date becomes the anchor.
        foreach (var date in GetUnitDates(snapUnit))
        {
            if (date.Day == 1)
            {
                return date;
            }
        }

        // A row without a month start falls back to the month that fills most of the viewport
        // beginning at this row.
        return GetDominantMonth(snapUnit);
    }

    public DateOnly GetDominantMonth(int firstUnit)
    {
        var counts = new Dictionary<(int Year, int Month), int>();
        var dominant = default((int Year, int Month));
        int dominantCount = -1;

        foreach (var date in GetViewportDates(firstUnit))
        {
            var key = (date.Year, date.Month);
            int count = counts.TryGetValue(key, out var current) ? current + 1 : 1;
            counts[key] = count;

            // Ties go to the earlier (Year, Month) key. If 21 of the 42 dates fall in each of two
            // months, the earlier month reaches 21 first and the later month's equal count does
            // not replace it.
            if (count > dominantCount ||
                (count == dominantCount && key.CompareTo(dominant) < 0))
            {
                dominant = key;
                dominantCount = count;
            }
        }

        return dominantCount >= 0
            ? new DateOnly(dominant.Year, dominant.Month, 1)
            : GetUnitStartDate(firstUnit);
    }

    public VisibleDateRange ToVisibleRange(int snapUnit, DateOnly today)
    {
        // today is passed straight to the resolver; this class does not read it itself.
        return CalendarRangeResolver.Resolve(
            new CalendarDisplayRequest(DisplayType, GetAnchorDate(snapUnit)),
            Settings,
            today);
    }

    private int GetWeekStartDayNumber(int weekIndex) => _weekStartDayNumber + (weekIndex * DaysPerWeek);

    private int GetWeekIndex(int dayNumber) => FloorDivide(dayNumber - _weekStartDayNumber, DaysPerWeek);

    private int GetWorkDayNumber(int unit)
    {
        int weekIndex = FloorDivide(unit, _workWeekDayCount);
        int dayOffset = Mod(unit, _workWeekDayCount);
        return GetWeekStartDayNumber(weekIndex) + _workWeekOffset + dayOffset;
    }

    private int GetWorkDayUnit(int dayNumber)
    {
        // A week's work days can run past the next week's start when offset plus length exceeds
        // seven, so both the mapped week and the week before it are checked.
        int mappedWeekIndex = GetWeekIndex(dayNumber);
        for (int weekIndex = mappedWeekIndex; weekIndex >= mappedWeekIndex - 1; weekIndex--)
        {
            int workStart = GetWeekStartDayNumber(weekIndex) + _workWeekOffset;
            int workEnd = workStart + _workWeekDayCount - 1;
            if (dayNumber >= workStart && dayNumber <= workEnd)
            {
                return (weekIndex * _workWeekDayCount) + (dayNumber - workStart);
            }
        }

        // The day is not a work day; map it to the nearest preceding work day unit.
        int mappedWorkStart = GetWeekStartDayNumber(mappedWeekIndex) + _workWeekOffset;
        // With week start 0, offset 0 and five days, Saturday (day number 5) misses both weeks and
        // lies after work start 0, so it maps to unit 4, the Friday. A day before the week's work
        // start maps to the previous week's last unit.
        return dayNumber >= mappedWorkStart
            ? (mappedWeekIndex * _workWeekDayCount) + _workWeekDayCount - 1
            : (mappedWeekIndex * _workWeekDayCount) - 1;
    }

    private bool RowContainsFirstOfMonth(int weekIndex)
    {
        int firstDayNumber = GetWeekStartDayNumber(weekIndex);
        for (int dayOffset = 0; dayOffset < DaysPerWeek; dayOffset++)
        {
            if (DateOnly.FromDayNumber(firstDayNumber + dayOffset).Day == 1)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rounds toward negative infinity, unlike C# division: -1 / 7 gives 0 with remainder -1, and
    /// because the signs differ the result becomes -1.
    /// </summary>
    private static int FloorDivide(int value, int divisor)
    {
        int quotient = value / divisor;
        return (value % divisor != 0 && (value < 0) != (divisor < 0))
            ? quotient - 1
            : quotient;
    }

    /// <summary>
    /// Keeps the remainder in [0, divisor) for a positive divisor: -1 % 5 is -1, so the result is
    /// 4.
    /// </summary>
    private static int Mod(int value, int divisor)
    {
        int remainder = value % divisor;
        return remainder < 0 ? remainder + divisor : remainder;
    }
}
