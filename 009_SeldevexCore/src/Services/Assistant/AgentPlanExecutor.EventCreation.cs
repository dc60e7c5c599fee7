using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Itenso.TimePeriod;
using Microsoft.Extensions.DependencyInjection;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Folders;
using Seldevex.Core.Domain.Models.Synchronization;
using Seldevex.Core.Domain.Messaging.Client.Accounts;
using Seldevex.Services.Interfaces;
using Seldevex.Core.Domain.Messaging.Server;
using Seldevex.Core.Integration;
using Seldevex.Core.Requests.Folder;
using Seldevex.Core.Requests.Mail;


namespace Seldevex.Core.Services.Assistant;

/// <summary>
/// Executes a validated plan in Core: resolves handles and calls the
/// request pipelines. It never writes UI directly; navigation goes
/// through <see cref="IAgentPlanHost"/> (the transport).
/// </summary>
public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
{
    #region Calendar

    private async Task<StepOutcome> CreateEventAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        if (step.Args is not StepArgs.EventArgs details)
        {
            return Failed(step, Translator.VoiceIssue_MissingDetails);
        }

        if (string.IsNullOrWhiteSpace(details.Title))
        {
            return Failed(step, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Title));
        }

        var host = Host;
        if (host is null)
        {
            return Failed(step, Translator.VoiceResult_LaunchUnavailable);
        }

        // Pick the calendar: the named one when it is editable, otherwise the first editable one.
        var calendar = await ResolveCalendarAsync(details.CalendarId, run).ConfigureAwait(false);

        if (calendar is null)
        {
            return Failed(step, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceResult_NoCalendar, Translator.VoiceBubble_AllAccounts));
        }

        var now = DateTime.Now;

        DateTime start, end;
        // Explicit start bounds win over a find_time slot. The slot is used only when no start was
        // given.
        if (details.Slot is { } slot && !details.Start.HasValue)
        {
            // A find_time result without explicit bounds: the suggested slot, else the next free one.
            var length = TimeSpan.FromMinutes(slot.Minutes > 0 ? slot.Minutes : 60);
            var suggested = slot.Suggested ?? await FindFreeSlotAsync(slot, length, null, run).ConfigureAwait(false);
            if (suggested is null)
            {
                return Failed(step, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceResult_NoFreeSlot, details.Title.Trim()));
            }

            start = suggested.Value;
            end = suggested.Value + length;
        }
        else
        {
            // The Kind is cleared so the editor treats the times as wall-clock values in the
            // chosen calendar. With no start given, the event begins at now plus 30 minutes
            // rounded up to the slot step, and runs for one hour.
            start = DateTime.SpecifyKind(details.Start ?? RoundUp(now.AddMinutes(30)), DateTimeKind.Unspecified);
            end = DateTime.SpecifyKind(details.End ?? start.AddHours(1), DateTimeKind.Unspecified);
        }

        // All-day means whole days, whatever hours came with it.
        if (details.AllDay)
        {
            start = start.Date;
            // All-day events cover whole dates. An end on or before the start date becomes the
            // next day, so the event always covers at least one day.
            end = end.Date <= start ? start.AddDays(1) : end.Date;
        }
        else if (end <= start)
        {
            // A timed event that ends at or before its start is given a 30-minute length instead
            // of being rejected.
            end = start.AddMinutes(30);
        }

        var attendees = details.Attendees.ToList();

        // No names were given: fall back to the people of the step the target points at.
        if (attendees.Count == 0 && step.Target is StepTarget.FromStep people)
        {
            attendees = await PeopleOfStepAsync(run, people.N, people.Part, ct).ConfigureAwait(false);
        }

        await host.OpenEventEditorAsync(new CalendarEventComposeNavigationArgs
        {
            HasPendingInput = true,
            SelectedCalendarId = calendar.Id,
            Title = details.Title.Trim(),
            Location = details.Location?.Trim() ?? string.Empty,
            IsAllDay = details.AllDay,
            StartDate = start,
            EndDate = end,
            NotesHtml = string.IsNullOrWhiteSpace(details.Notes) ? string.Empty : WebUtility.HtmlEncode(details.Notes.Trim()),
            ShowAs = ParseShowAs(details.ShowAs),
            Attendees = attendees
                .Where(person => !string.IsNullOrWhiteSpace(person.Address))
                .Select(person => new CalendarEventAttendeeDraft(person.Name ?? person.Address, person.Address))
                .ToList()
        }).ConfigureAwait(false);

        return Done(step, new[] { ItemRef.Calendar(calendar.AccountId, calendar.Id) }, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceResult_EventReview, Plain(details.Title)));
    }

    /// <summary>
    /// The named calendar when it is writable, else the first editable calendar of an account
    /// with calendar access — its primary calendar first.
    /// </summary>
    private async Task<AccountCalendar> ResolveCalendarAsync(Guid? calendarId, PlanRun run)
    {
        if (calendarId is not null)
        {
            var calendar = await calendarService.GetAccountCalendarAsync(calendarId.Value).ConfigureAwait(false);
            // A named calendar that is read-only or can't be found isn't an error. The search just
            // falls through to the first writable calendar.
            if (calendar is not null && !calendar.IsReadOnly)
            {
                return calendar;
            }
        }

        var accounts = await AccountsAsync(run).ConfigureAwait(false);
        foreach (var account in accounts.Where(account => account.IsCalendarAccessGranted && account.IsCalendarAccessEnabled))
        {
            var calendars = await calendarService.GetAccountCalendarsAsync(account.Id).ConfigureAwait(false) ?? [];
            // Within each account, the primary calendar wins if it is writable. Accounts are tried
            // in the order AccountsAsync returns them, so the first account with any writable
            // calendar decides.
            var pick = calendars.FirstOrDefault(calendar => calendar.IsPrimary && !calendar.IsReadOnly)
                       ?? calendars.FirstOrDefault(calendar => !calendar.IsReadOnly);
            if (pick is not null)
            {
                return pick;
            }
        }

        return null;
    }

    /// <summary>
    /// First spot of the requested length that is free in all calendars, inside the day bounds
    /// (default or working hours) across the slot's range; the latest one when asked for.
    /// Busy intervals come from the local calendars; tentative time counts as busy and
    /// free-marked items don't.
    /// </summary>
    private async Task<DateTime?> FindFreeSlotAsync(SlotRequest slot, TimeSpan length, Guid? excludedEventId, PlanRun run)
    {
        if (length <= TimeSpan.Zero || slot.To < slot.From)
        {
            return null;
        }

        // The lookup period runs from midnight of the first day to midnight after the last day.
        // Events that only touch the edges of the slot range are still loaded.
        var period = new TimeRange(slot.From.Date, slot.To.Date.AddDays(1), false);
        var busy = new List<(DateTime Start, DateTime End)>();
        var accounts = await AccountsAsync(run).ConfigureAwait(false);
        foreach (var account in accounts.Where(account => account.IsCalendarAccessGranted && account.IsCalendarAccessEnabled))
        {
            var calendars = await calendarService.GetAccountCalendarsAsync(account.Id).ConfigureAwait(false) ?? [];
            foreach (var calendar in calendars)
            {
                // Events are read for every calendar of every account with calendar access, so a
                // clash in any of them blocks the slot, not just clashes in the calendar being
                // written to.
                var events = await calendarService.GetCalendarEventsAsync(calendar, period).ConfigureAwait(false) ?? [];
                busy.AddRange(events
                    .Where(item => !item.IsHidden && item.Id != excludedEventId && item.ShowAs != CalendarItemShowAs.Free
                                   // An all-day event blocks its days only when it is marked out of office.
                                   && (!item.IsAllDayEvent || item.ShowAs == CalendarItemShowAs.OutOfOffice))
                    .Select(item => (item.LocalStartDate, item.LocalEndDate)));
            }
        }

        var workStart = preferencesService.WorkingHourStart.Ticks;
        var workEnd = preferencesService.WorkingHourEnd.Ticks;
        // Working hours are used only when they form a valid span inside one day. Otherwise the
        // default day bounds apply, so a bad preference can't produce a negative or day-crossing
        // window.
        var useWork = slot.WithinWorkingHours && preferencesService.IsWorkingHoursEnabled &&
                      workStart >= 0 && workEnd > workStart && workEnd < TimeSpan.FromDays(1).Ticks;
        var dayStart = useWork ? TimeOnly.FromTimeSpan(preferencesService.WorkingHourStart) : DefaultDayStart;
        var dayEnd = useWork ? TimeOnly.FromTimeSpan(preferencesService.WorkingHourEnd) : DefaultDayEnd;

        // Zero-length and inverted intervals are dropped, and the rest are sorted by start,
        // because Gaps walks the list once with a cursor and relies on that order.
        var busyList = busy.Where(b => b.End > b.Start).OrderBy(b => b.Start).ToList();
        var earliest = DateTime.Now;

        var days = Enumerable.Range(0, (slot.To.Date - slot.From.Date).Days + 1)
            .Select(offset => slot.From.Date.AddDays(offset));
        if (slot.Latest)
        {
            days = days.Reverse();
        }

        foreach (var day in days)
        {
            var dayFrom = day + dayStart.ToTimeSpan();
            var dayTo = day + dayEnd.ToTimeSpan();
            // On the first day the window starts at the requested From time if that is later than
            // the day start. On the last day it is cut at To, unless To is exactly midnight, which
            // means the whole day.
            if (day == slot.From.Date && slot.From > dayFrom)
            {
                dayFrom = slot.From;
            }
            if (day == slot.To.Date && slot.To.TimeOfDay > TimeSpan.Zero && slot.To < dayTo)
            {
                dayTo = slot.To;
            }

            // Times in the past are never offered. Today's window starts at now rounded up to the
            // slot step, so it can begin later than the working-hours start.
            if (dayFrom < earliest)
            {
                dayFrom = RoundUp(earliest);
            }
            // A window already shorter than the requested length can't hold the slot, so the day
            // is skipped without computing gaps.
            if (dayTo - dayFrom < length)
            {
                continue;
            }

            var gaps = Gaps(dayFrom, dayTo, busyList).ToList();
            if (slot.Latest)
            {
                gaps.Reverse();
            }

            foreach (var (gapStart, gapEnd) in gaps)
            {
                // For the latest slot, the candidate ends flush with the end of the gap and is
                // rounded down. For the earliest slot, it starts at the gap start rounded up.
                // Either way rounding can push it outside the gap, so the check below is still
                // needed.
                var candidate = slot.Latest ? RoundDown(gapEnd - length) : RoundUp(gapStart);
                if (candidate >= gapStart && candidate + length <= gapEnd)
                {
                    return candidate;
                }
            }
        }

        return null;
    }

    /// <summary>Free gaps between busy intervals (sorted by start) within [from, to].</summary>
    private static IEnumerable<(DateTime Start, DateTime End)> Gaps(DateTime from, DateTime to, List<(DateTime Start, DateTime End)> busy)
    {
        var cursor = from;
        foreach (var (start, end) in busy)
        {
            if (end <= cursor)
            {
                continue;
            }

            // Busy intervals are sorted by start, so once one starts at or after the window end,
            // none of the later ones can overlap.
            if (start >= to)
            {
                break;
            }

            if (start > cursor)
            {
                yield return (cursor, start);
            }

            // The cursor only moves forward. A busy interval nested inside an earlier, longer one
            // doesn't pull it back or open a false gap.
            cursor = end > cursor ? end : cursor;
        }

        if (cursor < to)
        {
            yield return (cursor, to);
        }
    }

    private static DateTime RoundUp(DateTime time)
    {
        var step = SlotStep.Ticks;
        // This rounds up to a multiple of SlotStep measured from tick zero, keeping the Kind. A
        // time already on a step stays unchanged. With a 15-minute step, 10:07 becomes 10:15 and
        // 10:15 stays 10:15.
        return new DateTime((time.Ticks + step - 1) / step * step, time.Kind);
    }

    private static DateTime RoundDown(DateTime time)
    {
        var step = SlotStep.Ticks;
        return new DateTime(time.Ticks / step * step, time.Kind);
    }

    #endregion

    #region Folder

    private async Task<StepOutcome> RunFolderStepAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        var args = step.Args as StepArgs.FolderArgs;

        if (step.Action == AgentAction.CreateFolder)
        {
            return await CreateFolderAsync(run, step, args).ConfigureAwait(false);
        }

        if (step.Target is not StepTarget.Folder location)
        {
            return Failed(step, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Folder));
        }

        ct.ThrowIfCancellationRequested();
        var folder = await folderService.GetFolderAsync(location.FolderId).ConfigureAwait(false);
        if (folder is null)
        {
            return new StepOutcome(step.N, StepStatus.Failed, Array.Empty<ItemRef>(), string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceIssue_NoFolder, Gloss(step), Translator.VoiceBubble_AllAccounts));
        }

        var name = Plain(folder.ResolvedDisplayName ?? string.Empty);
        var touched = new[] { ItemRef.Folder(folder.MailAccountId, folder.Id) };

        // Special and system folders can't be renamed or deleted.
        if (step.Action is AgentAction.RenameFolder or AgentAction.DeleteFolder &&
            (folder.SpecialFolderType != SpecialFolderType.Other || folder.IsSystemFolder))
        {
            return Failed(step, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceIssue_SystemFolder, name));
        }

        switch (step.Action)
        {
            case AgentAction.MarkFolderRead:
            {
                var refusal = RefusalReason(await requestDelegator.ExecuteAsync(new FolderOperationPreperationRequest(FolderOperation.MarkAllAsRead, folder)).ConfigureAwait(false));
                return refusal is null ? Done(step, touched, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceResult_FolderMarkedRead, name)) : Failed(step, refusal);
            }

            case AgentAction.EmptyFolder:
            {
                var refusal = RefusalReason(await requestDelegator.ExecuteAsync(new FolderOperationPreperationRequest(FolderOperation.Empty, folder)).ConfigureAwait(false));
                return refusal is null ? Done(step, touched, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceResult_FolderEmptied, name)) : Failed(step, refusal);
            }

            case AgentAction.PinFolder:
            case AgentAction.UnpinFolder:
            {
                var pin = step.Action == AgentAction.PinFolder;
                var refusal = RefusalReason(await requestDelegator.ExecuteAsync(new FolderOperationPreperationRequest(
                    pin ? FolderOperation.Pin : FolderOperation.UnPin, folder)).ConfigureAwait(false));
                if (refusal is not null)
                {
                    return Failed(step, refusal);
                }

                // The sidebar only pulls folder pins on a refresh — ask for one now.
                messenger.Send(new AccountsMenuRefreshRequested(false));
                return Done(step, touched, string.Format(System.Globalization.CultureInfo.CurrentCulture, pin ? Translator.VoiceResult_FolderPinned : Translator.VoiceResult_FolderUnpinned, name));
            }

            case AgentAction.RenameFolder:
            {
                // A rename takes NewName first and falls back to Name, so a plan that puts the
                // target name in Name still works.
                var newName = args?.NewName?.Trim() ?? args?.Name?.Trim();
                if (string.IsNullOrWhiteSpace(newName))
                {
                    return Failed(step, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_FolderName));
                }

                var refusal = RefusalReason(await requestDelegator.ExecuteAsync(new FolderOperationPreperationRequest(FolderOperation.Rename, folder, newName)).ConfigureAwait(false));
                return refusal is null
                    ? Done(step, touched, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceResult_Renamed, name, Plain(newName)))
                    : Failed(step, refusal);
            }

            case AgentAction.DeleteFolder:
            {
                // Delete goes straight to the account's request queue without a refusal check, so
                // it reports done once queued.
                await requestDelegator.ExecuteAsync(folder.MailAccountId, new IRequestBase[] { new DeleteFolderRequest(folder) }).ConfigureAwait(false);
                return Done(step, touched, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceResult_Deleted, name));
            }

            case AgentAction.SyncFolder:
            {
                // Sync is only requested through the messenger. Done means the sync was asked for,
                // not that it finished.
                messenger.Send(new NewMailSynchronizationRequested(new MailSynchronizationOptions
                {
                    AccountId = folder.MailAccountId,
                    Type = MailSynchronizationType.FoldersOnly,
                    SynchronizationFolderIds = new List<Guid> { folder.Id }
                }));
                return Done(step, touched, string.Format(System.Globalization.CultureInfo.CurrentCulture, Translator.VoiceResult_FolderSyncStarted, name));
            }

            default:
                return Failed(step, Translator.VoiceIssue_Missing_Change);
        }
    }

    #endregion

    /// <summary>
    /// Resolves the mails a step works on, cached per step: a mail query, explicit items,
    /// the items of an earlier step, or the mails of an earlier step's people.
    /// </summary>
    private async Task<List<MailCopy>> ResolveMailsAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        // The results are cached per step number. A later step that refers to this one sees the
        // same list, and a re-run of the step doesn't query again.
        if (run.Mails.TryGetValue(step.N, out var cached))
        {
            return cached;
        }

        List<MailCopy> mails;
        switch (step.Target)
        {
            case StepTarget.Mails(var accountId, var query):
                mails = await FetchMailsAsync(accountId, query, step.Action, run, ct).ConfigureAwait(false);
                break;

            case StepTarget.MailItems(var items):
                mails = await LoadMailsAsync(items, ct).ConfigureAwait(false);
                break;

            // When the earlier step's mails are already cached, they are copied, so changes to
            // this step's list don't alter the upstream entry. Otherwise the mails are loaded from
            // the items that step recorded as touched.
            case StepTarget.FromStep { Part: "items" } reference when run.Mails.TryGetValue(reference.N, out var upstream):
                mails = upstream.ToList();
                break;

            case StepTarget.FromStep { Part: "items" } reference:
                mails = await LoadMailsAsync(TouchedOf(run, reference.N, ItemKind.Mail), ct).ConfigureAwait(false);
                break;

            case StepTarget.FromStep reference:
                // "the senders' last mails": the person list becomes a mail query.
                var people = await PeopleOfStepAsync(run, reference.N, reference.Part, ct).ConfigureAwait(false);
                // With no people there is nothing to query. This returns an empty list instead of
                // an unfiltered query over all mail.
                mails = people.Count == 0
                    ? []
                    : await FetchMailsAsync(null, MailQuery.Empty with { SenderAddresses = people.Select(person => person.Address).ToList() }, step.Action, run, ct).ConfigureAwait(false);
                break;

            default:
                mails = [];
                break;
        }

        // Empty results are cached too, so a target that matched nothing isn't fetched again.
        run.Mails[step.N] = mails;
        return mails;
    }
}
