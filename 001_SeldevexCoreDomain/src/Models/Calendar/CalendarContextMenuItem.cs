using System;
using System.Collections.Generic;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// Provider-neutral context menu item model.
/// Children falls back to an empty list when ChildItems is not given.
/// </summary>
public sealed record CalendarContextMenuItem(CalendarContextMenuAction Action, bool IsPrimary = false, bool IsEnabled = true, IReadOnlyList<CalendarContextMenuItem>? ChildItems = null)
{
    public CalendarContextMenuAction Action { get; init; } = Action;
    public bool IsPrimary { get; init; } = IsPrimary;
    public bool IsEnabled { get; init; } = IsEnabled;
    public IReadOnlyList<CalendarContextMenuItem>? ChildItems { get; init; } = ChildItems;
    /// <summary>
    /// Children is set once from the constructor argument, never null, so HasChildren needs no null
    /// check; a later init or with-expression on ChildItems leaves Children unchanged.
    /// </summary>
    public IReadOnlyList<CalendarContextMenuItem> Children { get; init; } = ChildItems ?? Array.Empty<CalendarContextMenuItem>();
    public bool HasChildren => Children.Count > 0;
}
