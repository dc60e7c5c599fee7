using System;
using System.Collections.Generic;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.Domain.Models.Calendar;

public sealed record CalendarLayoutPlacement(
    ICalendarItem Item,
    DateOnly Date,
    CalendarLayoutRect Bounds,
    CalendarPlacementKind Kind);

public sealed record CalendarLayoutMonthCell(
    DateOnly Date,
    int Index,
    int Row,
    int Column,
    CalendarLayoutRect Bounds);

/// <summary>
/// Equality compares the HiddenItems list by reference, not by contents.
/// </summary>
public sealed record CalendarLayoutOverflowCell(
    DateOnly Date,
    List<ICalendarItem> HiddenItems,
    CalendarLayoutRect Bounds)
{
    /// <summary>
    /// Recomputed on each read from the current HiddenItems count, so adding or removing items from
    /// the list changes the label.
    /// </summary>
    public string Text => CalendarItemOverflow.FormatMoreText(HiddenItems.Count);
}
