/*
 * Decides how many stacked items fit in a day cell before a More button is needed, and builds the
 * localized visible and accessible text for that button.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// Formatting and accessibility for the calendar day overflow control.
/// </summary>
public static class CalendarItemOverflow
{
    public const int MaxAllDayLanes = 3;
    public const double MoreButtonHeight = 20;
    public const double MoreButtonGap = 4;

    /// <summary>
    /// Returns how many items of the ordered stack fit within availableHeight.
    /// When an item is hidden, reserves space for the More button instead of
    /// overflowing the band.
    /// </summary>
    public static int FitStack(
        IReadOnlyList<double> itemHeights,
        double availableHeight,
        double gap,
        double moreButtonHeight)
    {
        ArgumentNullException.ThrowIfNull(itemHeights);

        var total = itemHeights.Count;
        if (total == 0) return 0;
        // When every item fits, no room is kept for the button.
        if (CountFitting(itemHeights, availableHeight, gap) == total) return total;

        var fit = 0;
        double used = 0;
        for (var i = 0; i < total; i++)
        {
            var next = used + (i > 0 ? gap : 0) + itemHeights[i];
            // Each kept item must still leave gap plus button height; heights 20,20,20 in 60 with
            // gap 4 need 68 in all, so one item is kept, because the second reaches 68.
            if (next + gap + moreButtonHeight > availableHeight) break;
            used = next;
            fit++;
        }
        return fit;
    }

    /// <summary>
    /// Exactly one picks the singular text; zero and larger counts use the plural.
    /// </summary>
    public static string FormatMoreText(int hiddenCount) => string.Format(
        CultureInfo.CurrentCulture,
        hiddenCount == 1 ? Translator.Calendar_MoreEvents_Singular : Translator.Calendar_MoreEvents_Plural,
        hiddenCount);

    public static string FormatAccessibleName(
        int hiddenCount,
        DateOnly date,
        CultureInfo? culture)
    {
        // A null culture uses the current culture, and the date gets the long-date pattern.
        var renderCulture = culture ?? CultureInfo.CurrentCulture;
        return string.Format(
            renderCulture,
            Translator.Calendar_MoreEvents_AccessibleName,
            hiddenCount,
            date.ToDateTime(TimeOnly.MinValue).ToString("D", renderCulture));
    }

    private static int CountFitting(IReadOnlyList<double> itemHeights, double availableHeight, double gap)
    {
        double used = 0;
        for (var i = 0; i < itemHeights.Count; i++)
        {
            used += (i > 0 ? gap : 0) + itemHeights[i];
            // The index of the first overflowing item equals the count that fit.
            if (used > availableHeight) return i;
        }
        return itemHeights.Count;
    }
}
