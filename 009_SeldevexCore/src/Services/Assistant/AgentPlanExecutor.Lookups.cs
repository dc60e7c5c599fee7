using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Contacts;
using Seldevex.Core.Domain.Models.Folders;
using Seldevex.Core.Domain.Models.MailItem;

namespace Seldevex.Core.Services.Assistant;

public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
{
    private const int ContactLookupPageLimit = 200;

    private async Task<List<AccountContact>> LoadContactsAsync(ContactQuery query,
        CancellationToken ct)
    {
        List<AccountContact> contacts;

        // Known addresses are matched first and then narrowed by the query's
        // list, category and favourite filters; without them a name search runs.
        if (query.Addresses.Count > 0)
        {
            contacts = await LoadByAddressesAsync(query.Addresses, ct).ConfigureAwait(false);

            if (query.ListId is Guid listId)
            {
                // List membership comes from at most ContactLookupPageLimit members of the list,
                // so an address-matched contact beyond the first 200 members by recent interaction
                // is dropped. A null page counts as an empty list and filters every contact out.
                var members = await contactService.GetContactsPageAsync(new ContactQueryFilter(ListId: listId),
                    0,
                    ContactLookupPageLimit,
                    ContactSortOrder.MostRecentInteraction).ConfigureAwait(false);
                var ids = (members?.Contacts ?? Array.Empty<AccountContact>())
                    .Select(member => member.Id)
                    .ToHashSet();
                contacts = contacts.Where(c => ids.Contains(c.Id)).ToList();
            }

            if (query.CategoryId is Guid categoryId)
            {
                contacts = contacts.Where(c => c.CategoryIds.Contains(categoryId)).ToList();
            }

            if (query.FavoritesOnly)
            {
                contacts = contacts.Where(contact => contact.IsFavorite).ToList();
            }
        }
        else
        {
            var found = await contactService.GetContactsPageAsync(new ContactQueryFilter(
                    ListId: query.ListId,
                    FavoritesOnly: query.FavoritesOnly,
                    NameQuery: Clean(query.NameWords),
                    CategoryId: query.CategoryId),
                0,
                ContactLookupPageLimit,
                ContactSortOrder.MostRecentInteraction).ConfigureAwait(false);

            // Cancellation is only observed after the service call returns, because the page
            // request takes no token.
            ct.ThrowIfCancellationRequested();
            contacts = Distinct(found?.Contacts ?? Array.Empty<AccountContact>());
        }

        // A limit of zero or below means no cap; with a limit of 5 and 12 matches, the first 5 in
        // the current order are kept.
        return query.Limit > 0 ? contacts.Take(query.Limit).ToList() : contacts;
    }

    /// <summary>
    /// Opens one mail on the device, or runs the device search for the step's
    /// criteria when it resolved to more than one.
    /// </summary>
    private async Task<StepOutcome> ResolveAndOpenMailAsync(ResolvedStep step, PlanRun run,
        CancellationToken ct)
    {
        var mails = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);
        if (mails.Count == 0)
        {
            return NothingMatched(step, Translator.VoiceIssue_NoMails);
        }

        var host = Host;
        if (host is null)
        {
            return Failed(step, Translator.VoiceResult_LaunchUnavailable);
        }

        if (mails.Count == 1)
        {
            await host.OpenMailAsync(mails[0]).ConfigureAwait(false);
            return Done(step, Refs(mails), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_OpenedMail, Subject(mails[0])));
        }

        // The search opens under the first mail's account, while AccountIds still carries every
        // account that the resolved mails span.
        var account = mails[0].AssignedAccount;
        var query = step.Target is StepTarget.Mails mailsTarget ? mailsTarget.Query : MailQuery.Empty;

        // Keep every resolved folder: a role word like "inbox" maps to more
        // than one folder when several synced accounts share it, and the
        // device search spans them all instead of guessing one.
        var folders = query.FolderIds.Count > 0
            ? await folderService.GetFoldersByIdsAsync(query.FolderIds.ToList(), ct).ConfigureAwait(false) ?? new List<MailItemFolder>()
            : mails.Select(mail => mail.AssignedFolder).OfType<MailItemFolder>().DistinctBy(folder => folder.Id).ToList();

        var accountIds = mails.Select(mail => mail.AssignedAccount.Id).Distinct().ToList();

        // Only a single, non-negated sender address without sender domains
        // narrows the device search by sender.
        var singleAddress = query.SenderAddresses.Count == 1 && query.SenderDomains.Count == 0 && !query.Negated
            ? query.SenderAddresses[0]
            : string.Empty;
        var criteria = new MailSearchCriteria(Query: Clean(query.Text),
            Mode: SearchMode.Boolean,
            Scope: query.FolderIds.Count > 0 ? MailSearchScope.CurrentFolder : MailSearchScope.AllFolders,
            Reach: MailSearchReach.DownloadedOnly,
            FromText: Clean(singleAddress),
            ToText: string.Empty,
            DateFrom: query.From is { } from ? ToUtc(from) : null,
            DateTo: query.To is { } to ? ToUtc(to) : null,
            HasAttachements: query.Flags.HasFlag(MailStateFlags.HasAttachments),
            ReadStatus: query.Flags.HasFlag(MailStateFlags.Unread) ? MailReadStatusFilter.Unread
                : query.Flags.HasFlag(MailStateFlags.Read) ? MailReadStatusFilter.Read : MailReadStatusFilter.All,
            FlaggedOnly: query.Flags.HasFlag(MailStateFlags.Flagged),
            FolderIds: folders.Select(folder => folder.Id).ToList(),
            AccountIds: accountIds)
        {
            // The sender kind is mapped relative to the default criteria's sender kind rather than
            // set on its own.
            SenderKind = ToDeviceSenderKind(MailSearchCriteria.Empty.SenderKind, query.SenderKind),
        };

        await host.OpenSearchAsync(account, folders.Cast<IMailItemFolder>().ToList(), criteria).ConfigureAwait(false);
        return Done(step, Refs(mails), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Showing, CountText(mails.Count)));
    }

    /// <summary>
    /// Non-recurring targets pass through unchanged. Recurring ones are swapped for their single
    /// occurrence only when the calendar service returns one.
    /// </summary>
    private async Task<List<EventTarget>> ResolveEventTargetsAsync(IReadOnlyList<EventTarget> targets)
    {
        var resolved = new List<EventTarget>();
        foreach (var target in targets)
        {
            if (!target.Event.IsRecurringEvent)
            {
                resolved.Add(target);
                continue;
            }

            // Recurring events resolve to their single occurrence when one exists.
            var occurrence = await calendarService.GetCalendarItemTargetAsync(new CalendarItemTarget(
                target.Event,
                CalendarEventTargetType.Single)).ConfigureAwait(false);
            resolved.Add(occurrence is null ? target : target with { Event = occurrence });
        }

        // Deduplication runs after resolution, so two targets that resolve to the same occurrence
        // collapse into one, keeping the first in input order.
        return resolved.DistinctBy(target => target.Event.Id).ToList();
    }
}
