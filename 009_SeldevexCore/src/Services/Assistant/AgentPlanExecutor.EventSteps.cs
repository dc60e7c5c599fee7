using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Seldevex.Agent.Runtime.Plan;
using static Seldevex.Agent.Runtime.Plan.StepArgs;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Platform;
using Seldevex.Services.Interfaces;

namespace Seldevex.Core.Services.Assistant;

public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
{
    // ---- event steps ----------------------------------------------------------------------------

    /// <summary>The event with the account it lives on and what the reader must know about it.</summary>
    private async Task<EventTarget> ToTargetAsync(CalendarItem item, Seldevex.Core.Domain.Entities.Shared.MailAccount account, PlanRun run)
    {
        var attendees = await GetAttendeesAsync(item, run).ConfigureAwait(false);
        // An event with no organizer recorded counts as the person's own, so RespondToEvent
        // filters it out as something they organize.
        var isOrganizer = string.IsNullOrWhiteSpace(item.OrganizerEmail) || SameAddress(item.OrganizerEmail, account.Address);
        // Counts only people other than the account owner; an event where the owner is the only
        // attendee gives zero.
        var otherAttendees = attendees.Count(attendee => !SameAddress(attendee.Email, account.Address));

        return new EventTarget(item, account, isOrganizer, otherAttendees);
    }

    private async Task<List<CalendarEventAttendee>> GetAttendeesAsync(CalendarItem item, PlanRun run)
    {
        // Attendees are cached per run under the item id, so several steps on the same event read
        // them once.
        if (run.Attendees.TryGetValue(item.Id, out var cached))
            return cached;

        List<CalendarEventAttendee> attendees;
        try
        {
            attendees = await calendarService.GetAttendeesAsync(item.EventTrackingId).ConfigureAwait(false) ?? [];
        }
        catch (Exception ex)
        {
            Serilog.Log.Debug(ex, "Could not read the attendees of an event for an assistant step.");
            attendees = [];
        }

        run.Attendees[item.Id] = attendees;
        return attendees;
    }

    /// <summary>
    /// Keeps the targets the action applies to; when none is left, the issue says why.
    /// </summary>
    private static List<EventTarget> FilterForAction(AgentAction action, IReadOnlyList<EventTarget> targets, out string issue)
    {
        issue = null;
        var matching = targets.ToList();

        // Actions that write to the event leave out read-only calendars. FindEvents and
        // JoinMeeting do not write, so they skip this check.
        if (action is AgentAction.DeleteEvent or AgentAction.UpdateEvent or AgentAction.SetEventShowAs or AgentAction.RespondToEvent or AgentAction.SetEventReminder)
        {
            var editable = matching.Where(target => target.Event.AssignedCalendar?.IsReadOnly != true).ToList();
            // The issue is set only when read-only calendars removed every candidate. A later
            // filter that empties the list overwrites it with its own reason.
            if (editable.Count == 0 && matching.Count > 0)
                issue = string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_ReadOnlyCalendar, EventTitle(matching[0].Event));
            matching = editable;
        }

        // Responding is only meant for invitations from someone else, so events the person
        // organizes are left out.
        if (action == AgentAction.RespondToEvent && matching.Count > 0)
        {
            var invited = matching.Where(target => !target.IsOrganizer).ToList();
            if (invited.Count == 0)
                issue = string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_OwnEvent, EventTitle(matching[0].Event));
            matching = invited;
        }

        if (action == AgentAction.JoinMeeting && matching.Count > 0)
        {
            var joinable = matching.Where(target => CalendarJoinLinkResolver.TryGetEffectiveJoinUri(target.Event, out _)).ToList();
            if (joinable.Count == 0)
                issue = string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_NoJoinLink, EventTitle(matching[0].Event));
            matching = joinable;
        }

        return matching;
    }

    private static ItemRef Ref(EventTarget target) => new(ItemKind.Event, target.Account.Id, target.Event.Id.ToString());

    private static List<ItemRef> Refs(IEnumerable<EventTarget> targets) => targets.Select(Ref).ToList();

    private static string EventTitle(CalendarItem item) => string.IsNullOrWhiteSpace(item.Title) ? Translator.VoiceResult_NoSubject : Plain(item.Title);

    private static string When(CalendarItem item)
        => item.IsAllDayEvent
            ? item.LocalStartDate.ToString("D", CultureInfo.CurrentCulture)
            : item.LocalStartDate.ToString("f", CultureInfo.CurrentCulture);

    private static string EventName(IReadOnlyList<EventTarget> targets)
        => targets.Count == 1 ? EventTitle(targets[0].Event) : EventsText(targets.Count);

    private static string ShowAsName(CalendarItemShowAs showAs) => showAs switch
    {
        CalendarItemShowAs.Free => Translator.VoiceStep_ShowAs_Free,
        CalendarItemShowAs.Tentative => Translator.VoiceStep_ShowAs_Tentative,
        CalendarItemShowAs.OutOfOffice => Translator.VoiceStep_ShowAs_OutOfOffice,
        CalendarItemShowAs.WorkingElsewhere => Translator.VoiceStep_ShowAs_WorkingElsewhere,
        _ => Translator.VoiceStep_ShowAs_Busy
    };

    private static CalendarItemShowAs? ParseShowAs(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Spaces are removed first, so "out of office" and "Working Elsewhere" match the enum
        // names without regard to case. The table below covers other common words.
        if (Enum.TryParse<CalendarItemShowAs>(value.Replace(" ", string.Empty), true, out var parsed))
            return parsed;

        // Anything not recognised returns null, and the caller then reports a missing change.
        return value.Trim().ToLowerInvariant() switch
        {
            "oof" or "away" or "out of office" or "outofoffice" => CalendarItemShowAs.OutOfOffice,
            "working elsewhere" or "remote" or "elsewhere" => CalendarItemShowAs.WorkingElsewhere,
            "tentative" or "maybe" => CalendarItemShowAs.Tentative,
            "free" or "available" => CalendarItemShowAs.Free,
            "busy" => CalendarItemShowAs.Busy,
            _ => null
        };
    }

    private async Task<StepOutcome> RunEventStepAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        var targets = await ResolveEventsAsync(step, run, ct).ConfigureAwait(false);
        if (targets.Count == 0)
            return NothingMatched(step, Translator.VoiceIssue_NoEvents);

        targets = FilterForAction(step.Action, targets, out var issue);
        if (targets.Count == 0)
            return Failed(step, issue ?? Translator.VoiceResult_NoEventsLeft);

        var change = step.Args as EventChangeArgs;

        switch (step.Action)
        {
            case AgentAction.FindEvents:
            {
                // The earliest one is the point; a multi-day block has no single moment to open
                // at.
                var shown = targets.OrderBy(target => target.Event.IsAllDayEvent).ThenBy(target => target.Event.StartDate).First().Event;
                // With no host nothing is opened, but the step still reports the event as opened.
                if (Host is { } host)
                    await host.OpenEventAsync(shown).ConfigureAwait(false);

                return targets.Count == 1
                    ? Done(step, Refs(targets), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_EventOpened, EventTitle(shown), When(shown)))
                    : Done(step, Refs(targets), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_TasksFound, EventsText(targets.Count), string.Join(", ", targets.Take(5).Select(target => EventTitle(target.Event) + " (" + When(target.Event) + ")")) + (targets.Count > 5 ? string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_AndMore, targets.Count - 5) : "")));
            }

            case AgentAction.DeleteEvent:
                // Events are handled one by one and the step stops at the first refusal. Events
                // already deleted stay deleted, and the failure does not say how many were.
                foreach (var target in targets)
                {
                    var refusal = RefusalReason(await requestDelegator
                        .ExecuteAsync(new CalendarOperationPreparationRequest(CalendarSynchronizerOperation.DeleteEvent, target.Event))
                        .ConfigureAwait(false));
                    if (refusal != null)
                        return Failed(step, refusal);
                }

                return Done(step, Refs(targets), targets.Count == 1
                    ? string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_EventDeleted, EventTitle(targets[0].Event))
                    : string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Deleted, EventsText(targets.Count)));

            case AgentAction.UpdateEvent:
                return await UpdateEventsAsync(step, change, targets, run, ct).ConfigureAwait(false);

            case AgentAction.SetEventShowAs:
            {
                var showAs = ParseShowAs(change?.ShowAs);
                // A missing or unreadable availability value fails the whole step before any event
                // is touched.
                if (showAs is null)
                    return Failed(step, Translator.VoiceIssue_Missing_Change);

                foreach (var target in targets)
                {
                    var refusal = await SaveEventAsync(target, CalendarSynchronizerOperation.UpdateEvent, item => item.ShowAs = showAs.Value).ConfigureAwait(false);
                    if (refusal != null)
                        return Failed(step, refusal);
                }

                return Done(step, Refs(targets), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_EventShowAs, EventName(targets), ShowAsName(showAs.Value)));
            }

            case AgentAction.RespondToEvent:
            {
                // With no response given, the invitation is accepted. Any word outside the decline
                // and tentative lists also counts as accepting.
                var answer = change?.Response?.Trim().ToLowerInvariant() ?? "accept";
                var operation = answer switch
                {
                    "decline" or "no" => CalendarSynchronizerOperation.DeclineEvent,
                    "tentative" or "maybe" => CalendarSynchronizerOperation.TentativelyAcceptEvent,
                    _ => CalendarSynchronizerOperation.AcceptEvent
                };
                var message = change?.Message?.Trim();
                foreach (var target in targets)
                {
                    // An empty or blank message after trimming uses the request without a message,
                    // so no empty note is sent.
                    var request = string.IsNullOrEmpty(message)
                        ? new CalendarOperationPreparationRequest(operation, target.Event)
                        : new CalendarOperationPreparationRequest(operation, target.Event, null, message);

                    var refusal = RefusalReason(await requestDelegator.ExecuteAsync(request).ConfigureAwait(false));
                    if (refusal != null)
                        return Failed(step, refusal);
                }

                var verb = operation switch
                {
                    CalendarSynchronizerOperation.DeclineEvent => Translator.VoiceResult_EventDeclined,
                    CalendarSynchronizerOperation.TentativelyAcceptEvent => Translator.VoiceResult_EventTentative,
                    _ => Translator.VoiceResult_EventAccepted
                };
                return Done(step, Refs(targets), string.Format(CultureInfo.CurrentCulture, verb, EventName(targets)));
            }

            case AgentAction.SetEventReminder:
            {
                // Zero minutes is allowed and means a reminder at start time; a negative or
                // missing value fails the step.
                if (change?.ReminderMinutes is not { } minutes || minutes < 0)
                    return Failed(step, Translator.VoiceIssue_Missing_Change);

                foreach (var target in targets)
                {
                    // The list holds this one reminder and is passed as the full new set, so the
                    // event's earlier reminders are replaced rather than added to.
                    var reminders = new List<Reminder>
                    {
                        new()
                        {
                            Id = Guid.NewGuid(),
                            CalendarItemId = target.Event.Id,
                            DurationInSeconds = minutes * 60L,
                            ReminderType = CalendarItemReminderType.Popup
                        }
                    };

                    var refusal = await SaveEventAsync(target, CalendarSynchronizerOperation.UpdateEvent, _ => { }, reminders).ConfigureAwait(false);
                    if (refusal != null)
                        return Failed(step, refusal);
                }

                return Done(step, Refs(targets), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_ReminderSet, EventName(targets), MinutesText(minutes)));
            }

            case AgentAction.JoinMeeting:
            {
                // That a link is present is a property the filter establishes; whether this host
                // can open one is not, and is answered by the outcome rather than assumed away.
                var meeting = targets[0];
                // Checked again because the filter dropped the resolved link; a null link counts
                // as missing.
                if (!CalendarJoinLinkResolver.TryGetEffectiveJoinUri(meeting.Event, out var joinUri) || joinUri is null)
                    return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_NoJoinLink, EventTitle(meeting.Event)));

                // Resolved when needed so a host without a launcher fails this one step with a
                // readable message.
                var launcher = services.GetService<IExternalLauncher>();
                if (launcher is null)
                    return Failed(step, Translator.VoiceResult_LaunchUnavailable);

                var launch = await launcher.LaunchUriAsync(joinUri, ct).ConfigureAwait(false);
                return launch.IsSuccess
                    ? Done(step, [Ref(meeting)], string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Joined, EventTitle(meeting.Event)))
                    : Failed(step, launch.ErrorMessage ?? Translator.VoiceResult_LaunchUnavailable);
            }

            default:
                // Actions that do not belong to events end here.
                return Failed(step, Translator.VoiceIssue_Missing_Change);
        }
    }

    /// <summary>Reads, edits and writes one calendar item back through the request delegator, returning its refusal if any.</summary>
    private async Task<string> SaveEventAsync(EventTarget target, CalendarSynchronizerOperation operation, Action<CalendarItem> change, List<Reminder> newReminders = null)
    {
        var item = await calendarService.GetCalendarItemAsync(target.Event.Id).ConfigureAwait(false) ?? target.Event;
        // Read a second time rather than copied so the request carries an untouched before-state;
        // the change below edits only the first copy. When the service returns null both fall back
        // to the same target.Event object, and the change then shows up in the original too.
        var original = await calendarService.GetCalendarItemAsync(target.Event.Id).ConfigureAwait(false) ?? target.Event;
        item.AssignedCalendar ??= target.Event.AssignedCalendar;
        original.AssignedCalendar ??= target.Event.AssignedCalendar;
        var attendees = await calendarService.GetAttendeesAsync(item.EventTrackingId).ConfigureAwait(false) ?? [];
        // A separate list for the before-state, read the same way as the one above so the two can
        // be compared.
        var originalAttendees = await calendarService.GetAttendeesAsync(item.EventTrackingId).ConfigureAwait(false) ?? [];
        var oldReminders = await calendarService.GetRemindersAsync(item.Id).ConfigureAwait(false) ?? [];

        // The change is applied after all reads, so neither the original nor the old reminders see
        // it.
        change(item);

        return RefusalReason(await requestDelegator
            .ExecuteAsync(new CalendarOperationPreparationRequest(operation, item, attendees, null, original, originalAttendees, null, newReminders ?? oldReminders, oldReminders))
            .ConfigureAwait(false));
    }
}
