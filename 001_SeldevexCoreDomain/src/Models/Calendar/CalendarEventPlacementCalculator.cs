/*
 * Computes the left offset and width of timed events in one day column, keyed by each interval's
 * SourceIndex. Invalid intervals are dropped and the rest sorted. Overlapped mode goes to
 * OverlappedCalendarLayout. Other modes put events into lanes inside clusters of overlapping
 * events and size the lanes when each cluster closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

public static class CalendarEventPlacementCalculator
{
    public const double RightSpacing = 10d;
    public const double ProtectedTitleHeight = 32d;

    public static IReadOnlyList<CalendarOverlapPlacement> Calculate(
        IEnumerable<CalendarOverlapInterval> intervals,
        double dayWidth,
        double hourHeight,
        CalendarEventDisplayMode mode)
    {
        dayWidth = double.IsFinite(dayWidth) ? Math.Max(0, dayWidth) : 0;
        // A non-positive or non-finite hour height falls back to 60, so the ProtectTitles minute
        // conversion never divides by zero.
        hourHeight = double.IsFinite(hourHeight) && hourHeight > 0 ? hourHeight : 60;
        // Reserves 4 units of padding plus RightSpacing; a day width of 114 leaves 100.
        var usableWidth = Math.Max(0, dayWidth - 4 - RightSpacing);
        var ordered = intervals
            .Where(item => double.IsFinite(item.StartMinute) && double.IsFinite(item.EndMinute) && item.EndMinute > item.StartMinute)
            .OrderBy(item => item.StartMinute)
            .ThenBy(item => mode == CalendarEventDisplayMode.Squeezed ? item.EndMinute : -item.EndMinute)
            .ThenBy(item => item.Id)
            .ThenBy(item => item.SourceIndex)
            .ToList();

        if (mode == CalendarEventDisplayMode.Overlapped)
        {
            return [.. OverlappedCalendarLayout
                .Calculate(ordered, usableWidth)
                .Select(item => item with { Left = item.Left + Math.Min(2, dayWidth) })];
        }

        List<CalendarOverlapPlacement> result = [];
        List<(CalendarOverlapInterval Interval, int Lane)> group = [];
        List<double> laneEnds = [];
        double groupEnd = double.NegativeInfinity;

        void FlushGroup()
        {
            if (group.Count == 0) return;

            IEnumerable<(CalendarOverlapInterval Interval, int Lane)> renderedGroup = mode == CalendarEventDisplayMode.LimitedOverlap
                ? group.OrderBy(entry => entry.Lane).ThenBy(entry => entry.Interval.StartMinute)
                : group;
            // The lane count is the cluster's peak; three overlapping events in a usable width of
            // 100 give lanes of 33.3, so lane 1 starts at 35.3.
            var laneWidth = (mode == CalendarEventDisplayMode.Squeezed ? dayWidth : usableWidth) / laneEnds.Count;
            foreach (var entry in renderedGroup)
            {
                var left = entry.Lane * laneWidth;
                // LimitedOverlap lets an event spread 30% over its neighbour, capped at the usable
                // width.
                var width = mode switch
                {
                    CalendarEventDisplayMode.Squeezed => Math.Max(0, laneWidth - 4 - RightSpacing),
                    CalendarEventDisplayMode.LimitedOverlap => Math.Min(usableWidth - left, laneWidth * 1.3),
                    _ => Math.Max(0, laneWidth - 2)
                };
                result.Add(new CalendarOverlapPlacement(entry.Interval.SourceIndex, Math.Min(dayWidth, 2 + left), width));
            }
            group.Clear();
            laneEnds.Clear();
            groupEnd = double.NegativeInfinity;
        }

        foreach (var item in ordered)
        {
            // A start at or after the cluster's latest occupied end ends the overlap, so the
            // finished cluster is laid out with its final lane count.
            if (item.StartMinute >= groupEnd) FlushGroup();

            // In ProtectTitles only the title strip holds the lane; at hour height 60 that is 32
            // minutes.
            var occupiedEnd = mode == CalendarEventDisplayMode.ProtectTitles
                ? Math.Min(item.EndMinute, item.StartMinute + (ProtectedTitleHeight * 60 / hourHeight))
                : item.EndMinute;
            // Reuses the first lane free by this start, else opens a new lane.
            var lane = laneEnds.FindIndex(value => value <= item.StartMinute);
            if (lane < 0)
            {
                lane = laneEnds.Count;
                laneEnds.Add(occupiedEnd);
            }
            else laneEnds[lane] = occupiedEnd;

            group.Add((item, lane));
            groupEnd = Math.Max(groupEnd, occupiedEnd);
        }

        FlushGroup();
        return result;
    }
}
