using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Itenso.TimePeriod;
using Serilog;
using Seldevex.Agent.Runtime.Plan;
using static Seldevex.Agent.Runtime.Plan.StepArgs;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Core.Services.Assistant;

public sealed partial class AgentPlanExecutor
{
    /// <summary>
    /// Resolves the calendar items a step will act upon. For a change meant for a whole series, the items
    /// are turned into their series (see <see cref="ToSeriesAsync"/>).
    /// </summary>
    private async Task<List<EventTarget>> ResolveEventsAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        // A step resolves once per run; a later step asking again gets the same list.
        if (run.Events.TryGetValue(step.N, out var resolved)) return resolved;

        List<EventTarget> targets;
        var change = step.Args as EventChangeArgs;
        // A change asking for the whole series, a delete included, is widened to the series.
        var isSeries = change is not null && change.Series;

        switch (step.Target)
        {
            case StepTarget.Events events:
                targets = await FindEventsAsync(events.AccountId, events.Query, step.Action, isSeries, run, ct).ConfigureAwait(false);
                break;

            case StepTarget.EventItems eventItems:
                targets = await LoadEventsAsync(eventItems.Items, run, ct).ConfigureAwait(false);
                break;

            // Only the "items" part of an earlier step yields events directly; any other part
            // falls to the case below as people.
            case StepTarget.FromStep { Part: "items" } then:
                // A copy is taken so widening or capping here leaves the earlier step's list as it
                // was.
                targets = run.Events.TryGetValue(then.N, out var fromSteps)
                    ? fromSteps.ToList()
                    : await LoadEventsAsync(TouchedOf(run, then.N, ItemKind.Event), run, ct).ConfigureAwait(false);
                break;

            case StepTarget.FromStep then:
                // The people of an earlier step stand for the events they attend.
                var people = await PeopleOfStepAsync(run, then.N, then.Part, ct).ConfigureAwait(false);
                // With no people, nothing is searched, since an empty address list would match no
                // one anyway.
                targets = people.Count is 0
                    ? []
                    : await FindEventsAsync(null, EventQuery.Empty with { AttendeeAddresses = people.Select(person => person.Address).ToList(), All = true }, step.Action, isSeries, run, ct).ConfigureAwait(false);
                break;

            default:
                targets = [];
                break;
        }

        if (isSeries) targets = await ToSeriesAsync(targets).ConfigureAwait(false);

        // The result is stored even when empty, so a step that found nothing is not searched
        // again.
        run.Events[step.N] = targets;

        return targets;
    }

    /// <summary>Loads the calendar items an answer offered, skipping any that is gone or has no account.</summary>
    private async Task<List<EventTarget>> LoadEventsAsync(IEnumerable<ItemRef> items, PlanRun run, CancellationToken ct)
    {
        var targets = new List<EventTarget>();

        foreach (var item in items.Where(item => item.Kind is ItemKind.Event))
        {
            ct.ThrowIfCancellationRequested();

            // Ids that are not GUIDs are skipped rather than failing the whole list.
            if (!Guid.TryParse(item.Id, out var id)) continue;

            try
            {
                var calendarItem = await calendarService.GetCalendarItemAsync(id).ConfigureAwait(false);
                if (calendarItem is null) continue;

                // The calendar is fetched when missing because its account is preferred over the
                // one the answer gave.
                calendarItem.AssignedCalendar ??= await calendarService.GetAccountCalendarAsync(calendarItem.CalendarId).ConfigureAwait(false);

                var account = await AccountAsync(run, calendarItem.AssignedCalendar?.AccountId ?? item.AccountId).ConfigureAwait(false);
                if (account is null) continue;

                targets.Add(await ToTargetAsync(calendarItem, account, run).ConfigureAwait(false));
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Debug(ex, "Could not load an event of an assistant step.");
            }
        }

        // The same event offered twice is returned once, keeping the first.
        return targets.DistinctBy(target => target.Event.Id).ToList();
    }

    /// <summary>
    /// Finds calendar items on the account's calendars. An undated question means what is coming up: the
    /// past is only reached for when a date is actually given.
    /// </summary>
    private async Task<List<EventTarget>> FindEventsAsync(Guid? accountId, EventQuery query, AgentAction action, bool series, PlanRun run, CancellationToken ct)
    {
        var accounts = (await AccountsAsync(run).ConfigureAwait(false)).ToList();
        if (accountId.HasValue) accounts = accounts.Where(account => account.Id == accountId.Value).ToList();

        var calendars = new List<(AccountCalendar Calendar, MailAccount Account)>();

        foreach (var account in accounts)
        {
            var accountCalendars = await calendarService.GetAccountCalendarsAsync(account.Id).ConfigureAwait(false) ?? [];

            // Only calendars marked IsExtended are searched.
            calendars.AddRange(accountCalendars.Where(calendar => calendar.IsExtended).Select(calendar => (calendar, account)));
        }

        // An empty calendar list means every calendar of the accounts.
        if (query.CalendarIds.Count > 0)
        {
            var wanted = query.CalendarIds.ToHashSet();
            calendars = calendars.Where(entry => wanted.Contains(entry.Calendar.Id)).ToList();
        }

        var now = DateTime.Now;
        // A query whose From equals its To asks for what is on at one instant, not a zero-length
        // range.
        var isMoment = query.From is { } instant && query.To is { } end && instant == end;

        // Without a start the read begins a day back, so an event already under way is still
        // found.
        var from = query.From ?? now.AddDays(-1);
        // Without an end the window reaches a year past the start, or past now when no start is
        // given either.
        var to = query.To ?? (query.From ?? now).AddDays(365);

        // The read window is widened a day each way so an event that started earlier or runs past
        // the instant is still fetched; the exact test comes after reading. With From and To both
        // at 10:00 on the 5th, reading spans the 4th 10:00 to the 6th 10:00.
        if (isMoment)
        {
            from = from.AddDays(-1);
            to = to.AddDays(1);
        }

        var rows = new List<(CalendarItem Item, MailAccount Account)>();

        foreach (var (calendar, account) in calendars)
        {
            ct.ThrowIfCancellationRequested();

            try
            {
                var items = await calendarService.GetCalendarEventsAsync(calendar, new TimeRange(from, to)).ConfigureAwait(false) ?? [];

                rows.AddRange(items.Where(item => !item.IsHidden).Select(item => (item, account)));
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Warning(ex, "Could not read the events of a calendar for an assistant step.");
            }
        }

        // An event read more than once is kept only once.
        rows = rows.DistinctBy(row => row.Item.Id).ToList();

        // An undated query keeps only events not yet over; a moment keeps those starting at or
        // running across it; otherwise any event overlapping the window.
        if (query.From is null && query.To is null) rows = rows.Where(row => row.Item.LocalEndDate > now).ToList();
        else if (isMoment) rows = rows.Where(row => row.Item.LocalStartDate == query.From || (row.Item.LocalStartDate <= query.From && query.From < row.Item.LocalEndDate)).ToList();
        else rows = rows.Where(row => row.Item.LocalStartDate < to && row.Item.LocalEndDate > from).ToList();

        if (!string.IsNullOrWhiteSpace(query.TitleWords))
        {
            var title = query.TitleWords.Trim();

            // A title matches either way round, or by its words, so a short phrase and a long
            // title can find each other.
            rows = rows.Where(row => Fits(row.Item.Title, title) || Fits(title, row.Item.Title) || FitsWords(title, [row.Item.Title])).ToList();
        }

        if (query.AttendeeAddresses.Count > 0 || !string.IsNullOrWhiteSpace(query.AttendeeWords))
        {
            var matching = new List<(CalendarItem Item, MailAccount Account)>();

            foreach (var row in rows)
            {
                var attendees = await GetAttendeesAsync(row.Item, run).ConfigureAwait(false);
                // The organizer counts as an attendee, for both the address and the name match.
                var addresses = attendees.Select(attendee => attendee.Email).Append(row.Item.OrganizerEmail).ToList();
                var names = attendees.Select(attendee => attendee.Name).Append(row.Item.OrganizerDisplayName).Concat(addresses);

                var byAddress = query.AttendeeAddresses.Any(wanted => addresses.Any(address => SameAddress(address, wanted)));
                var byName = !string.IsNullOrWhiteSpace(query.AttendeeWords) && names.Any(name => FitsWords(query.AttendeeWords, [name]));

                if (byAddress || byName) matching.Add(row);
            }

            rows = matching;
        }

        rows = rows.OrderBy(row => row.Item.LocalStartDate).ToList();

        // After ordering by start, the earliest occurrence of each series is kept, so a series
        // limit counts series rather than occurrences.
        if (series) rows = rows.DistinctBy(row => row.Item.RecurringCalendarItemId ?? row.Item.Id).ToList();

        if (action is AgentAction.JoinMeeting)
        {
            // Join only narrows to events with a meeting link when at least one has one; otherwise
            // every match is kept.
            if (rows.Exists(row => CalendarJoinLinkResolver.TryGetEffectiveJoinUri(row.Item, out _)))
            {
                rows = rows.Where(row => CalendarJoinLinkResolver.TryGetEffectiveJoinUri(row.Item, out _)).ToList();
            }
        }

        // A limit of zero or less means no cap. The cap is applied last, after ordering, so the
        // earliest matches are kept.
        if (query.Limit > 0) rows = rows.Take(query.Limit).ToList();

        var targets = new List<EventTarget>();

        foreach (var (calendarItem, account) in rows) targets.Add(await ToTargetAsync(calendarItem, account, run).ConfigureAwait(false));

        return targets;
    }
}
