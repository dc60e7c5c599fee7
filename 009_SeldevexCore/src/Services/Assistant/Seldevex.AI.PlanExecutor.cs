using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Serilog;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Contacts;
using Seldevex.Core.Requests;
using Seldevex.Core.Requests.Contact;
using Seldevex.Services.Interfaces;

namespace Seldevex.Core.Services.Assistant;

/// <summary>
/// Carries out the steps of an assistant plan through the app's own services and requests.
/// </summary>
public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
{
    private const int ContactPageSize = 200;
    private const int PageSize = 200;
    private const int ListedItems = 5;
    private const int MaxRecipientMails = 20;
    private const string TraceSource = "assistant";

    private readonly IMailService mailService;
    private readonly IFolderService folderService;
    private readonly ISeldevexRequestDelegator requestDelegator;
    private readonly ICalendarService calendarService;
    private readonly ITaskService taskService;
    private readonly IContactService contactService;
    private readonly IMailCategoryService mailCategoryService;
    private readonly IMimeFileService mimeFileService;
    private readonly IPreferencesService preferencesService;
    private readonly IAccountService accountService;
    private readonly IServiceProvider services;
    private readonly IMailProviderRegistry providers;
    private readonly ISynchronizationManager synchronizationManager;
    private readonly IMessenger messenger;

    private const int UpcomingDays = 365;
    private const int MaxAnalyzedMails = 25;
    private const int MaxCodeMails = 5;
    private const int MaxRecipientFilterMails = 200;

    /// <summary>
    /// The contacts a step refers to. A step can reference the contacts an earlier step found, and resolution
    /// remembers them once per run rather than once for every step and every retry of them.
    /// </summary>
    private async Task<List<AccountContact>> ResolveContactsAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        // A step resolves once per run: later calls, including retries, get the same list, so a
        // retry acts on the contacts first found even if the store changed since.
        if (run.Contacts.TryGetValue(step.N, out var existing))
        {
            return existing;
        }

        List<AccountContact> contacts;
        switch (step.Target)
        {
            case StepTarget.Contacts contactTarget:
                contacts = await LoadContactsAsync(contactTarget.Query, ct).ConfigureAwait(false);
                break;
            case StepTarget.ContactItems items:
                contacts = await LoadContactsAsync(items.Items, ct).ConfigureAwait(false);
                break;
            case StepTarget.FromStep fromStep when fromStep.Part == "items":
                // The earlier step's remembered contacts are copied, so changing this step's list
                // leaves the earlier step's entry untouched; without a remembered list, fall back
                // to the contact items that step recorded as touched.
                contacts = run.Contacts.TryGetValue(fromStep.N, out var found)
                    ? found.ToList()
                    : await LoadContactsAsync(TouchedOf(run, fromStep.N, ItemKind.Contact), ct).ConfigureAwait(false);

                break;
            case StepTarget.FromStep fromStep:
            {
                // a step that found mail - "the contacts in the email from X" - has saved the people it found,
                // so carry them out as the addresses in mail are carried out
                var people = await PeopleOfStepAsync(run, fromStep.N, fromStep.Part, ct).ConfigureAwait(false);
                contacts = await LoadByAddressesAsync(people.Select(person => person.Address), ct).ConfigureAwait(false);
                break;
            }
            default:
                contacts = [];
                break;
        }

        // Cached even when empty, so a step that found nobody is not searched again on retry.
        run.Contacts[step.N] = contacts;
        return contacts;
    }

    private async Task<List<AccountContact>> LoadContactsAsync(IEnumerable<ItemRef> items, CancellationToken ct)
    {
        var refs = items.Where(item => item.Kind == ItemKind.Contact).ToList();
        // An identifier holding '@' is taken as an address and looked up in one batch; anything
        // else must parse as a Guid or is skipped silently.
        var contacts = await LoadByAddressesAsync(refs.Where(item => item.Id.Contains('@')).Select(item => item.Id), ct).ConfigureAwait(false);

        foreach (var item in refs.Where(item => !item.Id.Contains('@')))
        {
            ct.ThrowIfCancellationRequested();
            if (!Guid.TryParse(item.Id, out var id))
            {
                continue;
            }

            try
            {
                var contact = await ((IContactQueryService)contactService).GetContactAsync(id).ConfigureAwait(false);

                if (contact != null)
                {
                    contacts.Add(contact);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Debug(ex, "Could not load a contact of an assistant step.");
            }
        }

        // Address lookups and identifier lookups can return the same contact, so the merged list
        // is deduplicated.
        return Distinct(contacts);
    }

    /// <summary>
    /// Looks up the stored contacts for the given addresses, asking for each address once regardless of case.
    /// </summary>
    private async Task<List<AccountContact>> LoadByAddressesAsync(IEnumerable<string> addresses, CancellationToken ct)
    {
        var wanted = addresses.Where(address => !string.IsNullOrWhiteSpace(address)).Select(address => address.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        if (wanted.Count == 0)
        {
            return [];
        }

        ct.ThrowIfCancellationRequested();

        try
        {
            // A null result from the service is treated as no contacts; a failing lookup also
            // yields an empty list, which the caller reports as nothing matched rather than as an
            // error.
            return Distinct(await contactService.GetContactsByAddressesAsync(null, wanted).ConfigureAwait(false) ?? []);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Debug(ex, "Could not look up contacts by address for an assistant step.");
            return [];
        }
    }

    /// <summary>
    /// Two passes: first by Id, then by trimmed lower-case name and address, so the same person
    /// stored under two ids (for example in two accounts) is kept once, the first one seen winning.
    /// </summary>
    private static List<AccountContact> Distinct(IEnumerable<AccountContact> contacts)
        => contacts.DistinctBy(contact => contact.Id).DistinctBy(contact => (
            (contact.DisplayName ?? string.Empty).Trim().ToLowerInvariant(),
            (contact.PrimaryEmailAddress ?? string.Empty).Trim().ToLowerInvariant())).ToList();

    /// <summary>
    /// A contact's own reference: its address where it has one, otherwise its account and identifier.
    /// </summary>
    private static ItemRef Ref(AccountContact contact)
        => string.IsNullOrWhiteSpace(contact.PrimaryEmailAddress)
            ? new(ItemKind.Contact, contact.MailAccountId, contact.Id.ToString())
            : ItemRef.Contact(contact.PrimaryEmailAddress);

    private static List<ItemRef> Refs(IEnumerable<AccountContact> contacts)
        => contacts.Select(Ref).ToList();

    private static string ContactTitle(AccountContact contact)
        => !string.IsNullOrWhiteSpace(contact.DisplayName) ? Plain(contact.DisplayName) : contact.PrimaryEmailAddress ?? Translator.VoiceResult_NoSubject;

    private static string ContactName(IReadOnlyList<AccountContact> contacts)
        => contacts.Count == 1 ? ContactTitle(contacts[0]) : ContactsText(contacts.Count);

    /// <summary>
    /// Carries a contact operation out on the contacts the step resolves to.
    /// </summary>
    private async Task<StepOutcome> RunContactStepAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        var contacts = await ResolveContactsAsync(step, run, ct).ConfigureAwait(false);

        if (contacts.Count == 0)
        {
            return NothingMatched(step, Translator.VoiceIssue_NoContacts);
        }

        var change = step.Args as StepArgs.ContactChangeArgs;

        switch (step.Action)
        {
            case AgentAction.FindContacts:
                // At most ListedItems (5) contacts are named; an address is shown in angle
                // brackets only when it differs from the title, which already falls back to the
                // address when there is no name.
                var listed = string.Join(", ", contacts.Take(ListedItems).Select(contact => { var address = contact.PrimaryEmailAddress; return address != null && address.Length > 0 && !SameText(address, ContactTitle(contact)) ? $"{ContactTitle(contact)} <{address}>" : ContactTitle(contact); }));

                if (contacts.Count > ListedItems)
                {
                    // With 8 contacts this appends the "and more" text for the remaining 3.
                    listed += string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_AndMore, contacts.Count - ListedItems);
                }

                return Done(step, Refs(contacts), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_ContactsFound, ContactsText(contacts.Count), listed));

            case AgentAction.FavoriteContact:
            case AgentAction.UnfavoriteContact:
                var favorite = step.Action == AgentAction.FavoriteContact;

                // a contact already in the desired state is left alone, so re-running a step does not save it twice
                foreach (var contact in contacts.Where(contact => contact.IsFavorite != favorite))
                {
                    var original = RequestEntityCloner.Contact(contact);
                    var changed = RequestEntityCloner.Contact(contact);
                    changed.IsFavorite = favorite;

                    await requestDelegator.ExecuteLocalAsync(new ApplicationLocalContactRequest(ApplicationLocalContactOperation.SetFavorite, changed, original)).ConfigureAwait(false);
                }

                // The result lists all resolved contacts, including those already in the desired
                // state.
                return Done(step, Refs(contacts), string.Format(CultureInfo.CurrentCulture, favorite ? Translator.VoiceResult_Favorited : Translator.VoiceResult_Unfavorited, ContactName(contacts)));

            case AgentAction.AddContactToList:
            case AgentAction.RemoveContactFromList:
                return await ChangeListMembershipAsync(step, change, contacts).ConfigureAwait(false);

            case AgentAction.CategorizeContact:
                return await CategorizeContactsAsync(step, change, contacts).ConfigureAwait(false);

            case AgentAction.DeleteContact:
                // All deletions go through a single call carrying one request per contact.
                await requestDelegator.ExecuteAsync(contacts.Select(contact => new ContactOperationPreparationRequest(ContactSynchronizerOperation.DeleteContact, contact, null, null)).ToList()).ConfigureAwait(false);

                return Done(step, Refs(contacts), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Deleted, ContactName(contacts)));

            default:
                return Failed(step, Translator.VoiceIssue_Missing_Change);
        }
    }

    /// <summary>
    /// Adds the contacts to a list, or takes them off it, with one request for the list's account.
    /// </summary>
    private async Task<StepOutcome> ChangeListMembershipAsync(ResolvedStep step, StepArgs.ContactChangeArgs change, IReadOnlyList<AccountContact> contacts)
    {
        // The same message covers a missing list id and a list that no longer exists.
        if (change?.ListId is not Guid listId)
        {
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_List));
        }

        var list = await ((IContactQueryService)contactService).GetContactListAsync(listId).ConfigureAwait(false);

        if (list == null)
        {
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_List));
        }

        // a list whose contacts come from one address book holds only those; asked to put somebody else's contact in it,
        // put nothing in rather than answering for a list the contacts did not end up in
        var adding = step.Action == AgentAction.AddContactToList;
        // A list with no address book accepts contacts from any address book.
        var members = contacts.Where(contact => list.AddressBookId == null || list.AddressBookId == contact.AddressBookId).ToList();

        if (members.Count == 0)
        {
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_NoContactList, Plain(list.Name ?? string.Empty)));
        }

        var savedIds = members.Select(contact => contact.Id).ToList();

        // The fourth request argument holds ids to add and the fifth ids to remove; only one of
        // them is set.
        var request = adding
            ? new ContactListRequest(ContactSynchronizerOperation.UpdateContactListMembers, list, null, savedIds, null)
            : new ContactListRequest(ContactSynchronizerOperation.UpdateContactListMembers, list, null, null, savedIds);

        // Sent for the request's account, so all members change in one request.
        await requestDelegator.ExecuteAsync(request.MailAccountId, new IRequestBase[] { request }).ConfigureAwait(false);

        // Only the contacts that fit the list are reported, not every resolved contact.
        return Done(step, Refs(members), string.Format(CultureInfo.CurrentCulture, adding ? Translator.VoiceResult_AddedToList : Translator.VoiceResult_RemovedFromList, ContactName(members), Plain(list.Name ?? string.Empty)));
    }

    /// <summary>
    /// Adds a category to the contacts of the category's account, each request carrying the contact's full new set
    /// of categories; a contact that already has the category is left alone.
    /// </summary>
    private async Task<StepOutcome> CategorizeContactsAsync(ResolvedStep step, StepArgs.ContactChangeArgs change, IReadOnlyList<AccountContact> contacts)
    {
        if (change?.CategoryId is not Guid categoryId)
        {
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Category));
        }

        var category = await mailCategoryService.GetCategoryAsync(categoryId).ConfigureAwait(false);

        if (category == null)
        {
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Category));
        }

        var requests = new List<IRequestBase>();
        var changed = new List<AccountContact>();

        // Contacts of other accounts are skipped without mention, since a category belongs to one
        // account.
        foreach (var target in contacts.Where(contact => contact.MailAccountId == category.MailAccountId))
        {
            // Reloaded so the new set builds on the stored categories rather than the copy
            // remembered at resolution; if the reload returns null the remembered copy is used.
            var fresh = await ((IContactQueryService)contactService).GetContactAsync(target.Id).ConfigureAwait(false) ?? target;
            var labels = fresh.Categories ?? [];

            if (labels.Any(existing => existing.Id == category.Id))
            {
                continue;
            }

            // The request carries the whole set, existing categories plus the new one, so building
            // it from an out-of-date list would drop categories added since.
            requests.Add(new ContactCategoryRequest(fresh, labels.Append(category)));
            changed.Add(fresh);
        }

        // When every contact already has the category, or none belongs to its account, no request
        // is sent but the step still reports success.
        if (requests.Count > 0)
        {
            await requestDelegator.ExecuteAsync(category.MailAccountId, requests).ConfigureAwait(false);
        }

        // If nothing changed, all resolved contacts are reported as the result; the message names
        // all of them either way.
        return Done(step, Refs(changed.Count > 0 ? changed : (IEnumerable<AccountContact>)contacts), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Categorized, ContactName(contacts), Plain(category.Name ?? string.Empty)));
    }
}
