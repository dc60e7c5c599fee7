/*
 * Positions overlapping calendar intervals so they render as staggered, cascading blocks.
 * Calculate goes through the intervals in start order and keeps a list of those still running. A
 * chain of overlaps forms one cluster. When an interval starts with nothing running, the finished
 * cluster is flushed, and all its members share one column offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldevex.Core.Domain.Models.Calendar;

public readonly record struct CalendarOverlapInterval(int SourceIndex,
                                                      Guid Id,
                                                      double StartMinute,
                                                      double EndMinute);

public readonly record struct CalendarOverlapPlacement(int SourceIndex,
                                                       double Left,
                                                       double Width);

public static class OverlappedCalendarLayout
{
    public static IReadOnlyList<CalendarOverlapPlacement> Calculate(IEnumerable<CalendarOverlapInterval> intervals,
                                                                    double usableWidth)
    {
        // Non-finite or negative widths become zero, and every placement then gets a Left and
        // Width of zero.
        usableWidth = double.IsFinite(usableWidth) ? Math.Max(0, usableWidth) : 0;

        // Intervals with non-finite bounds, or with zero or negative length, are dropped and get
        // no placement. On equal starts the longer interval comes first, so it takes the lower
        // column.
        var ordered = intervals
            .Where(item => double.IsFinite(item.StartMinute)
                           && double.IsFinite(item.EndMinute)
                           && item.EndMinute > item.StartMinute)
            .OrderBy(item => item.StartMinute)
            .ThenByDescending(item => item.EndMinute)
            .ThenBy(item => item.Id)
            .ThenBy(item => item.SourceIndex);

        var placements = new List<CalendarOverlapPlacement>();
        var activeIntervals = new List<(double EndMinute, int Column)>();
        var cluster = new List<(int SourceIndex, int Column)>();

        void FlushCluster()
        {
            if (cluster.Count == 0)
            {
                return;
            }

            int maxColumn = cluster.Max(item => item.Column);
            // Each column shifts right by 40% of the width divided by the deepest column, capped
            // at 24. For example, width 200 and max column 2 give 40, capped to 24, so column 2
            // sits at 48 with width 152.
            double offset = maxColumn == 0 ? 0 : Math.Min(24, usableWidth * 0.40 / maxColumn);

            foreach ((int sourceIndex, int column) in cluster)
            {
                double left = column * offset;
                // Each block stretches to the right edge, so later columns lie over earlier ones
                // rather than beside them.
                placements.Add(new CalendarOverlapPlacement(sourceIndex, left, usableWidth - left));
            }

            cluster.Clear();
        }

        foreach (var interval in ordered)
        {
            // An end equal to the new start counts as no overlap, so back-to-back intervals start
            // a new cluster.
            activeIntervals.RemoveAll(item => item.EndMinute <= interval.StartMinute);
            if (activeIntervals.Count == 0)
            {
                FlushCluster();
            }

            // Columns are not reused: a new interval goes one past the highest running column,
            // even when lower ones are free.
            int column = activeIntervals.Count == 0
                ? 0
                : activeIntervals.Max(item => item.Column) + 1;

            activeIntervals.Add((interval.EndMinute, column));
            cluster.Add((interval.SourceIndex, column));
        }

        // Flushes the last cluster, which the loop never closes.
        FlushCluster();
        return placements;
    }
}
