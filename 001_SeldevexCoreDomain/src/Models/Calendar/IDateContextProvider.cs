/*
 * Supplies the culture, time zone and today's date that a range formatter takes alongside a
 * VisibleDateRange to produce its text.
 */
using System;
using System.Globalization;

namespace Seldevex.Core.Domain.Models.Calendar;

public interface ICalendarRangeTextFormatter
{
    string Format(VisibleDateRange range, IDateContextProvider dateContextProvider);
}

public interface IDateContextProvider
{
    CultureInfo Culture { get; }

    TimeZoneInfo TimeZone { get; }

    DateOnly GetToday();
}
