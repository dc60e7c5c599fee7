using System;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// Pointer selection result: the boundaries the user wants to turn into an event.
/// </summary>
public sealed record CalendarSelectionRange(DateTime Start, DateTime End)
{
    /// <summary>
    /// Produces an inclusive range between two cell origins. The caller supplies the cell
    /// duration, and the later cell contributes its whole duration.
    /// </summary>
    public static CalendarSelectionRange FromCells(DateTime anchor, DateTime current, TimeSpan cellDuration)
    {
        // A zero or negative duration is rejected. A zero duration would give a range with no
        // length.
        if (cellDuration <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(cellDuration));
        }

        // Drag direction does not matter. Anchor 10:00, current 9:00 and 30-minute cells give
        // 9:00–10:30.
        var start = anchor < current ? anchor : current;
        var reference = anchor > current ? anchor : current;
        return new CalendarSelectionRange(start, reference.Add(cellDuration));
    }

    /// <summary>
    /// Intersects the range with one local calendar day. Returns null when no positive
    /// time remains.
    /// </summary>
    public CalendarSelectionRange IntersectDay(DateOnly date)
    {
        var dayStart = date.ToDateTime(TimeOnly.MinValue);
        var dayEnd = dayStart.AddDays(1);
        var start = Start > dayStart ? Start : dayStart;
        var end = End < dayEnd ? End : dayEnd;
        // A range ending exactly at midnight touches the next day but yields null for it.
        if (start >= end)
        {
            return null;
        }

        return new CalendarSelectionRange(start, end);
    }
}
