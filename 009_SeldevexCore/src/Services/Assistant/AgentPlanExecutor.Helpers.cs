using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MimeKit;
using Serilog;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Services.Interfaces;
using Seldevex.Services.Models.MailItem;

namespace Seldevex.Core.Services.Assistant;

/// <summary>
/// Carries out plan steps from the local mirror and the MIME cache.
/// </summary>
public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
{
    private async Task<List<Recipient>> PeopleOfStepAsync(PlanRun run, int sourceStep, string part, CancellationToken ct)
    {
        var own = await OwnAddressesAsync(run).ConfigureAwait(false);
        var people = new List<Recipient>();

        if (run.Contacts.TryGetValue(sourceStep, out var contacts))
        {
            people.AddRange(contacts.Where(contact => !string.IsNullOrWhiteSpace(contact.PrimaryEmailAddress))
                .Select(contact => new Recipient(contact.PrimaryEmailAddress, contact.DisplayName)));
        }
        else if (run.Events.TryGetValue(sourceStep, out var targets))
        {
            foreach (var target in targets)
            {
                // Every part except "organizer" pulls attendees, including "people" and parts this
                // method does not name.
                if (part != "organizer")
                {
                    var attendees = await GetAttendeesAsync(target.Event, run).ConfigureAwait(false);
                    people.AddRange(attendees.Select(attendee => new Recipient(attendee.Email ?? string.Empty, attendee.Name)));
                }

                // `is` binds tighter than &&, so this reads (part is "people" or "organizer") &&
                // has organizer; any other part, such as "attendees", takes attendees only.
                if (part is "people" or "organizer" && !string.IsNullOrWhiteSpace(target.Event.OrganizerEmail))
                {
                    people.Add(new Recipient(target.Event.OrganizerEmail, target.Event.OrganizerDisplayName));
                }
            }
        }
        else if (run.Mails.TryGetValue(sourceStep, out var mails))
        {
            var readsSender = part is "sender" or "people";

            // A Draft carries the Drafts folder's account in FromAddress, not whom the message was written to.
            var readsRecipients = part is "recipients" or "people" || mails.All(mail => mail.IsDraft);

            if (readsSender)
            {
                // Drafts are skipped here for the same reason: their FromAddress is the user's own
                // account.
                people.AddRange(mails.Where(mail => !mail.IsDraft)
                    .Select(mail => new Recipient(mail.FromAddress ?? string.Empty, mail.FromName)));
            }

            if (readsRecipients)
            {
                // Reading a recipient may download a whole message, so only the first
                // MaxRecipientMails mails are opened.
                foreach (var mail in mails.Take(MaxRecipientMails))
                {
                    var mime = await ReadMimeAsync(mail, ct).ConfigureAwait(false);
                    if (mime is not null)
                    {
                        people.AddRange(mime.To.Mailboxes.Concat(mime.Cc.Mailboxes)
                            .Select(mailbox => new Recipient(mailbox.Address, ((InternetAddress)mailbox).Name)));
                    }
                }
            }
        }

        return people.Where(person => !string.IsNullOrWhiteSpace(person.Address) && person.Address.Contains('@')
                && !own.Contains(person.Address.Trim()))
            .Select(person => person with { Address = person.Address.Trim(), Name = string.IsNullOrWhiteSpace(person.Name) ? null : person.Name.Trim() })
            .DistinctBy(person => person.Address, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Cached on the run, so accounts are read once per plan; both the sending and the sign-in
    /// address count as the user's own, compared case-insensitively.
    /// </summary>
    private async Task<HashSet<string>> OwnAddressesAsync(PlanRun run)
        => run.OwnAddresses ??= new HashSet<string>(
            (await AccountsAsync(run).ConfigureAwait(false))
            .SelectMany(account => new[] { account.Address, account.AuthenticationAddress })
            .Where(address => !string.IsNullOrWhiteSpace(address))
            .Select(address => address!.Trim()),
            StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A null from the account service becomes an empty list, and that empty list is cached too, so
    /// later steps see no accounts without asking again.
    /// </summary>
    private async Task<List<MailAccount>> AccountsAsync(PlanRun run)
        => run.Accounts ??= await accountService.GetAccountsAsync().ConfigureAwait(false) ?? new List<MailAccount>();

    private async Task<MailAccount?> AccountAsync(PlanRun run, Guid? accountId)
        => accountId is null ? null
            : (await AccountsAsync(run).ConfigureAwait(false)).FirstOrDefault(account => account.Id == accountId);

    private async Task<List<MailAccount>> StepAccountsAsync(ResolvedStep step, PlanRun run)
    {
        var accounts = await AccountsAsync(run).ConfigureAwait(false);

        // An account named in the step's args wins outright, even when it matches no account and
        // the result is empty.
        if (step.Args is StepArgs.SystemArgs { AccountId: { } named })
        {
            return accounts.Where(account => account.Id == named).ToList();
        }

        // With no account on any target item the step spans every account.
        var ids = ItemRefsOf(step.Target).Select(item => item.AccountId).OfType<Guid>().ToHashSet();
        var narrowed = ids.Count > 0 ? accounts.Where(account => ids.Contains(account.Id)).ToList() : accounts.ToList();

        return narrowed;
    }

    private static IReadOnlyList<ItemRef> ItemRefsOf(StepTarget target) => target switch
    {
        StepTarget.MailItems mail => mail.Items,
        StepTarget.EventItems evt => evt.Items,
        StepTarget.TaskItems task => task.Items,
        StepTarget.ContactItems contact => contact.Items,
        _ => Array.Empty<ItemRef>()
    };

    /// <summary>What a step produced of the given kind; drafts count as mails.</summary>
    private static List<ItemRef> TouchedOf(PlanRun run, int sourceStep, ItemKind kind)
    {
        // A step with no outcome yet yields an empty list rather than failing.
        if (!run.Outcomes.TryGetValue(sourceStep, out var outcome)) return new List<ItemRef>();

        return outcome.Touched.Where(item => item.Kind == kind
            || (kind == ItemKind.Mail && item.Kind == ItemKind.Draft)).ToList();
    }

    private async Task<MimeMessage?> ReadMimeAsync(MailCopy mail, CancellationToken ct)
        => (await ReadMimeInformationAsync(mail, ct).ConfigureAwait(false))?.MimeMessage;

    private async Task<MimeMessageInformation?> ReadMimeInformationAsync(MailCopy mail, CancellationToken ct)
    {
        // A mail with no assigned account has no MIME location, so it gives null without a
        // download.
        if (mail.AssignedAccount is not { } account) return null;

        var mime = await TryReadMimeAsync(mail, account.Id, ct).ConfigureAwait(false);
        // The cache is tried first; a download happens only on a miss, then the cache is read once
        // more.
        if (mime is not null && mime.MimeMessage is not null) return mime;

        try
        {
            await synchronizationManager.DownloadMimeMessageAsync(mail, account.Id, ct).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Log.Debug(exception, "Could not download a mail's MIME for an assistant step.");
            return null;
        }

        return await TryReadMimeAsync(mail, account.Id, ct).ConfigureAwait(false);
    }

    private async Task<MimeMessageInformation?> TryReadMimeAsync(MailCopy mail, Guid accountId, CancellationToken ct)
    {
        try { return await mimeFileService.GetMimeMessageInformationAsync(mail.FileId, accountId, ct).ConfigureAwait(false); }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Log.Debug(exception, "Could not read a mail's MIME for an assistant step.");
            return null;
        }
    }

    private static StepOutcome Done(ResolvedStep step, IEnumerable<ItemRef> touched, string detail)
        => new(step.N, StepStatus.Done, touched.ToList(), detail);

    private static StepOutcome Failed(ResolvedStep step, string reason)
        => new(step.N, StepStatus.Failed, Array.Empty<ItemRef>(),
            string.IsNullOrWhiteSpace(step.Gloss) ? reason : string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Failed, Gloss(step), reason));

    /// <summary>
    /// App lock and read-only calendar errors get localized text; any other error passes its own
    /// message; no error means no refusal.
    /// </summary>
    private static string? RefusalReason(Core.Domain.Models.MailItem.SeldevexRequestDelegationResult result) => result.Error switch
    {
        Core.Domain.Models.AppLock.AppLockedException => Translator.AppLock_ActionDenied,
        Core.Domain.Exceptions.ReadOnlyCalendarException => Translator.CalendarReadOnly_Message,
        not null => result.Error.Message,
        _ => null
    };

    private static StepOutcome NothingMatched(ResolvedStep step, string template)
        => new(step.N, StepStatus.NothingMatched, Array.Empty<ItemRef>(), string.Format(CultureInfo.CurrentCulture, template, Gloss(step)));

    /// <summary>
    /// Strips "**" emphasis marks so a gloss reads as plain text; an empty gloss falls back to the
    /// action name.
    /// </summary>
    private static string Gloss(ResolvedStep step)
        => string.IsNullOrWhiteSpace(step.Gloss) ? step.Action.ToString() : step.Gloss.Replace("**", string.Empty).Trim();

    private static string CountText(int count)
        => count == 1 ? Translator.VoiceCount_Mail : string.Format(CultureInfo.CurrentCulture, Translator.VoiceCount_Mails, count);

    private static string DraftsText(int count)
        => count == 1 ? Translator.VoiceCount_Draft : string.Format(CultureInfo.CurrentCulture, Translator.VoiceCount_Drafts, count);

    private static string EventsText(int count)
        => count == 1 ? Translator.VoiceCount_Event : string.Format(CultureInfo.CurrentCulture, Translator.VoiceCount_Events, count);

    private static string TasksText(int count)
        => count == 1 ? Translator.VoiceCount_Task : string.Format(CultureInfo.CurrentCulture, Translator.VoiceCount_Tasks, count);

    private static string ContactsText(int count)
        => count == 1 ? Translator.VoiceCount_Contact : string.Format(CultureInfo.CurrentCulture, Translator.VoiceCount_Contacts, count);

    private static string AccountsLabel(IReadOnlyList<MailAccount> accounts)
        => accounts.Count == 1 ? AccountTitle(accounts[0]) : string.Format(CultureInfo.CurrentCulture, Translator.VoiceGuard_AccountCount, accounts.Count);

    private static string AccountTitle(MailAccount account)
        => !string.IsNullOrWhiteSpace(account.Name) ? account.Name
            : !string.IsNullOrWhiteSpace(account.SenderName) ? account.SenderName
            : account.Address ?? string.Empty;

    private static string Subject(MailCopy mail) => !string.IsNullOrWhiteSpace(mail.Subject)
        ? Plain(mail.Subject) : Translator.VoiceResult_NoSubject;

    private static string SenderName(MailCopy mail)
        => !string.IsNullOrWhiteSpace(mail.FromName) ? mail.FromName! : mail.FromAddress ?? string.Empty;

    private static string Plain(string text) => text.Replace("**", string.Empty).Trim();

    private static string Clean(string? text) => string.IsNullOrWhiteSpace(text) ? string.Empty : text.Trim();

    /// <summary>
    /// Picks the largest whole unit: 2880 gives 2 days, 120 gives 2 hours, 90 stays 90 minutes.
    /// Zero is a multiple of 1440, so 0 reads as 0 days.
    /// </summary>
    private static string MinutesText(int minutes) => minutes switch
    {
        var m when m % 1_440 == 0 => string.Format(CultureInfo.CurrentCulture, Translator.VoiceStep_Days, m / 1_440),
        var m when m % 60 == 0 => string.Format(CultureInfo.CurrentCulture, Translator.VoiceStep_Hours, m / 60),
        var m => string.Format(CultureInfo.CurrentCulture, Translator.VoiceStep_Minutes, m)
    };

    /// <summary>A target language as a person reads it: an OS culture name ("German") or the code itself.</summary>
    private static string LanguageName(string code)
    {
        try
        {
            // An empty or unknown code throws CultureNotFoundException, caught below, and the
            // trimmed code is shown instead.
            var culture = CultureInfo.GetCultureInfo(code.Trim());
            return string.IsNullOrWhiteSpace(culture.DisplayName) ? code.Trim() : culture.DisplayName;
        }
        catch (CultureNotFoundException)
        {
            return code.Trim();
        }
    }

    /// <summary>
    /// Either side empty never matches, so two blank values are not treated as the same.
    /// </summary>
    private static bool SameText(string? left, string? right)
        => !string.IsNullOrWhiteSpace(left) && !string.IsNullOrWhiteSpace(right)
            && string.Compare(left.Trim(), right.Trim(), CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0;

    private static bool SameAddress(string? left, string? right)
        => !string.IsNullOrWhiteSpace(left) && !string.IsNullOrWhiteSpace(right)
            && string.Equals(left.Trim(), right.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>Diacritic- and case-insensitive, so "Erstellt" fits "erstellt" and "Uberblick" fits "Überblick".</summary>
    private static bool Fits(string? text, string? part)
        => !string.IsNullOrWhiteSpace(text) && !string.IsNullOrWhiteSpace(part)
            && CultureInfo.InvariantCulture.CompareInfo.IndexOf(text, part.Trim(),
                CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;

    private static bool FitsWords(string? words, params string?[] texts)
    {
        // No words means no filter, so everything fits.
        if (string.IsNullOrWhiteSpace(words)) return true;

        // A string of only separators leaves no words and fits nothing, unlike a blank one.
        var listed = words.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Every word must appear in at least one text, so "invoice march" needs both, in any of
        // the fields.
        return listed.Length > 0 && listed.All(word => texts.Any(text => Fits(text, word)));
    }

    /// <summary>An event's local wall clock as Seldevex's UTC instant.</summary>
    private static DateTimeOffset ToUtc(DateTime local)
    {
        // The kind is reset so a Utc- or Local-tagged value is still read as wall-clock time in
        // the machine's zone; the offset is looked up for that date, so daylight saving is applied
        // per event.
        var unspecified = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        return new DateTimeOffset(unspecified, TimeZoneInfo.Local.GetUtcOffset(unspecified)).ToUniversalTime();
    }
}
