/*
 * Supplies date context from the running system: the current culture, the local time zone, and
 * today's date found by converting the UTC clock into that zone.
 */
using System;
using System.Globalization;

namespace Seldevex.Core.Domain.Models.Calendar;

public sealed class SystemDateContextProvider : IDateContextProvider
{
    public CultureInfo Culture => CultureInfo.CurrentCulture;
    public TimeZoneInfo TimeZone => TimeZoneInfo.Local;

    public DateOnly GetToday()
        => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, TimeZone).DateTime);
}
