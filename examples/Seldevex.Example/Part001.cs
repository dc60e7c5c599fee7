using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Example;

/// <summary>001: three overlapping events placed in a 200-wide day, and a reminder of 90 minutes as text.</summary>
internal static class Part001
{
    public static void Run()
    {
        CalendarOverlapInterval[] events =
        [
            new(0, Guid.NewGuid(), 9 * 60, 11 * 60),
            new(1, Guid.NewGuid(), 9 * 60 + 30, 10 * 60 + 30),
            new(2, Guid.NewGuid(), 10 * 60, 12 * 60),
        ];

        foreach (var placement in CalendarEventPlacementCalculator.Calculate(events, dayWidth: 200, hourHeight: 60, CalendarEventDisplayMode.Squeezed))
        {
            var source = events[placement.SourceIndex];
            Console.WriteLine($"001 event {placement.SourceIndex}: left {placement.Left:0.#}, width {placement.Width:0.#}, top {source.StartMinute}, height {source.EndMinute - source.StartMinute}");
        }

        Console.WriteLine($"001 reminder of 90 minutes: {CalendarReminderFormatter.Format(90 * 60)}");
    }
}
