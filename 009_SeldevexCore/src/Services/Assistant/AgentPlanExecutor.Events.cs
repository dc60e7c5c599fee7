using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Enums;
using static Seldevex.Agent.Runtime.Plan.StepArgs;

namespace Seldevex.Core.Services.Assistant;

public sealed partial class AgentPlanExecutor
{
    /// <summary>
    /// Moves, retimes, renames or relocates the events. A find_time slot (its suggestion, else the next free time)
    /// replaces the start; a new date keeps the time of day; a shift moves the resulting start; the length stays unless
    /// a duration is given. The step stops at the first refusal.
    /// </summary>
    private async Task<StepOutcome> UpdateEventsAsync(ResolvedStep step, EventChangeArgs change, IReadOnlyList<EventTarget> targets, PlanRun run, CancellationToken ct)
    {
        if (change is null
            || (change.NewDate is null && change.NewStart is null && change.ShiftMinutes is null && change.DurationMinutes is null
                && change.Slot is null && string.IsNullOrWhiteSpace(change.NewTitle) && change.NewLocation is null))
            return Failed(step, Translator.VoiceIssue_Missing_Change);

        DateTime? movedTo = null;

        foreach (var target in targets)
        {
            ct.ThrowIfCancellationRequested();

            var item = target.Event;
            var start = item.LocalStartDate;
            var length = change.DurationMinutes is > 0 and var minutes ? TimeSpan.FromMinutes(minutes) : item.LocalEndDate - item.LocalStartDate;

            if (change.Slot is { } slot)
            {
                var free = slot.Suggested ?? await FindFreeSlotAsync(slot, length, item.Id, run).ConfigureAwait(false);
                if (free is null)
                    return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_NoFreeSlot, EventTitle(item)));

                start = free.Value;
            }
            else if (change.NewStart is DateTime newStart)
            {
                start = newStart;
            }
            else if (change.NewDate is DateTime newDate)
            {
                start = newDate.Date + start.TimeOfDay;
            }

            if (change.ShiftMinutes is int shift)
                start = start.AddMinutes(shift);

            var retimed = start != item.LocalStartDate || length != item.LocalEndDate - item.LocalStartDate;
            var newTitle = change.NewTitle?.Trim();
            var refusal = await SaveEventAsync(target, CalendarSynchronizerOperation.UpdateEvent, edited =>
            {
                if (retimed)
                {
                    // The new times are wall-clock times of this device's zone.
                    edited.StartDate = DateTime.SpecifyKind(start, DateTimeKind.Unspecified);
                    edited.EndDate = DateTime.SpecifyKind(start + length, DateTimeKind.Unspecified);
                    edited.StartTimeZone = TimeZoneInfo.Local.Id;
                    edited.EndTimeZone = TimeZoneInfo.Local.Id;
                }

                if (!string.IsNullOrWhiteSpace(newTitle))
                    edited.Title = newTitle;

                if (change.NewLocation is not null)
                    edited.Location = change.NewLocation.Trim();
            }).ConfigureAwait(false);

            if (refusal != null)
                return Failed(step, refusal);

            if (retimed)
                movedTo = start;
        }

        return targets.Count == 1 && movedTo is { } moved
            ? Done(step, Refs(targets), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_EventMoved, EventTitle(targets[0].Event), moved.ToString("f", CultureInfo.CurrentCulture)))
            : Done(step, Refs(targets), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_EventUpdated, EventName(targets)));
    }

    /// <summary>
    /// Occurrences are replaced by their series (read through the calendar service, keeping the occurrence's
    /// calendar); events that are no occurrence, or whose series is gone, stay. A series reached twice is kept once.
    /// </summary>
    private async Task<List<EventTarget>> ToSeriesAsync(IReadOnlyList<EventTarget> targets)
    {
        var series = new List<EventTarget>();

        foreach (var target in targets)
        {
            if (target.Event.RecurringCalendarItemId is not Guid parentId)
            {
                series.Add(target);
                continue;
            }

            var parent = await calendarService.GetCalendarItemAsync(parentId).ConfigureAwait(false);
            if (parent is null)
            {
                series.Add(target);
                continue;
            }

            parent.AssignedCalendar ??= target.Event.AssignedCalendar;
            series.Add(target with { Event = parent });
        }

        return series.DistinctBy(target => target.Event.Id).ToList();
    }
}
