using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Serilog;
using Seldevex.Agent.Runtime.Plan;
using static Seldevex.Agent.Runtime.Plan.StepArgs;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Contacts;
using Seldevex.Core.Domain.Models.Folders;
using Seldevex.Core.Domain.Models.MailItem;

namespace Seldevex.Core.Services.Assistant;

/// <summary>
/// Platform side of the Assistant. It resolves item markers into real mails and performs the
/// actions the user already has.
/// </summary>
public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
{
    /// <summary>
    /// Turns item markers from a previous result into mails when they still exist.
    /// </summary>
    private async Task<List<MailCopy>> LoadMailsAsync(IEnumerable<ItemRef> items, CancellationToken ct)
    {
        var mails = new List<MailCopy>();

        foreach (var item in items.Where(item => item.Kind == ItemKind.Mail || item.Kind == ItemKind.Draft))
        {
            ct.ThrowIfCancellationRequested();

            // A marker whose id is not a Guid cannot name a mail and is skipped silently.
            if (!Guid.TryParse(item.Id, out var uniqueId)) continue;

            try
            {
                var mail = await mailService.GetSingleMailItemAsync(uniqueId).ConfigureAwait(false);

                // A mail without an account cannot have an operation queued for it, so it is
                // dropped as if it no longer existed.
                if (mail is not null && mail.AssignedAccount is not null)
                    mails.Add(mail);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Debug(ex, "Could not load a mail of an assistant step.");
            }
        }

        // Duplicate markers for the same mail are collapsed so an operation is queued only once
        // per mail.
        return mails.DistinctBy(mail => mail.UniqueId).ToList();
    }

    /// <summary>
    /// Finds mails with exactly the criteria the model extracted. No provider is asked for anything
    /// Seldevex's own sync and full-text search do not already offer.
    /// </summary>
    private async Task<List<MailCopy>> FetchMailsAsync(
        Guid? accountId,
        MailQuery query,
        AgentAction action,
        PlanRun run,
        CancellationToken ct)
    {
        var accounts = await AccountsAsync(run).ConfigureAwait(false);

        if (accountId is Guid wanted)
            accounts = accounts.Where(account => account.Id == wanted).ToList();

        var mails = new List<MailCopy>();

        foreach (var account in accounts)
        {
            ct.ThrowIfCancellationRequested();

            try
            {
                var folders = await FoldersForQueryAsync(account, query, action).ConfigureAwait(false);
                // An account with no folder to search is skipped rather than queried with an empty
                // folder list.
                if (folders.Count == 0) continue;

                var options = CreateOptions(folders, query, action);
                mails.AddRange(await FetchPagesAsync(options, ct).ConfigureAwait(false));
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not find the mails for an assistant step in account {AccountId}.", account.Id);
            }
        }

        // The same mail can come back from several folders or pages, so duplicates are dropped
        // before ordering and Limit, otherwise they would count twice against Limit.
        var filtered = mails
            .DistinctBy(mail => mail.UniqueId)
            .Where(mail => mail.AssignedAccount is not null)
            .Where(mail => MatchesSender(mail, query))
            .Where(mail => MatchesSenderKind(mail, query.SenderKind));

        // A draft query is answered by the drafts themselves.
        if (query.Flags.HasFlag(MailStateFlags.Draft))
            filtered = filtered.Where(mail => mail.IsDraft);

        // Ordering is redone here because results from several accounts and folders are merged and
        // the provider's own ordering only holds within one fetch.
        IEnumerable<MailCopy> ordered = query.Order == ResultOrder.Oldest
            ? filtered.OrderBy(mail => mail.CreationDate)
            : filtered.OrderByDescending(mail => mail.CreationDate);

        var result = ordered.ToList();

        // The recipient filter runs after ordering, so its cap of 200 keeps the newest or oldest
        // mails as requested rather than an arbitrary set.
        if (query.RecipientAddresses.Count > 0)
            result = await FilterByRecipientsAsync(result, query.RecipientAddresses, ct).ConfigureAwait(false);

        // Limit of zero or less means no limit.
        return query.Limit > 0 ? result.Take(query.Limit).ToList() : result;
    }

    /// <summary>
    /// Honours the folder the request was about. Without one, a broad search runs over the
    /// visible folders that are not excluded from it.
    /// </summary>
    private async Task<List<IMailItemFolder>> FoldersForQueryAsync(MailAccount account, MailQuery query, AgentAction action)
    {
        var folders = await folderService.GetFoldersAsync(account.Id).ConfigureAwait(false) ?? new();

        // Draft requests are answered by drafts, so only the draft folders
        // are searched, whatever folder the request named.
        if (query.Flags.HasFlag(MailStateFlags.Draft))
            return folders.Where(folder => folder.SpecialFolderType == SpecialFolderType.Draft).Cast<IMailItemFolder>().ToList();

        if (query.FolderIds.Count > 0)
        {
            var wanted = query.FolderIds.ToHashSet();
            return folders.Where(folder => wanted.Contains(folder.Id)).Cast<IMailItemFolder>().ToList();
        }

        // A broad search should not sweep up mail that is not waiting for anything: deleted,
        // junk and spam items only come up when the request is about that folder.
        return folders
            .Where(folder => !folder.IsHidden && !ExcludedFromBroadSearch.Contains(folder.SpecialFolderType))
            .Cast<IMailItemFolder>()
            .ToList();
    }

    private static MailListInitializationOptions CreateOptions(IReadOnlyList<IMailItemFolder> folders, MailQuery query, AgentAction action)
    {
        // The provider's sender filter is a substring match with one value, so it is only used
        // when a single address is the whole sender criterion. Any domain, words, second address
        // or negation leaves the provider unfiltered and MatchesSender does the work afterwards.
        var onlyAddress = query.SenderAddresses.Count == 1
            && query.SenderDomains.Count == 0
            && string.IsNullOrWhiteSpace(query.SenderWords)
            && !query.Negated
            ? query.SenderAddresses[0]
            : null;

        var options = new MailListInitializationOptions(folders)
        {
            Sender = Clean(onlyAddress),
            SearchQuery = Clean(query.Text),
            ReceivedAfterUtc = query.From is DateTime from ? ToUtc(from) : null,
            ReceivedBeforeUtc = query.To is DateTime to ? ToUtc(to) : null,
            RequireAttachments = query.Flags.HasFlag(MailStateFlags.HasAttachments),
            ReadStatus = query.Flags.HasFlag(MailStateFlags.Unread)
                ? MailReadStatusFilter.Unread
                : query.Flags.HasFlag(MailStateFlags.Read)
                    ? MailReadStatusFilter.Read
                    : MailReadStatusFilter.All,
            RequireFlagged = query.Flags.HasFlag(MailStateFlags.Flagged),
            // "Moving draft X" must find the draft even though drafts are excluded from ordinary lists.
            ExcludeDrafts = !query.Flags.HasFlag(MailStateFlags.Draft),
            ItemsPerPage = 200
        };

        return options;
    }

    /// <summary>
    /// Collects every result the provider can serve. The first page is not the whole mailbox.
    /// </summary>
    private async Task<List<MailCopy>> FetchPagesAsync(MailListInitializationOptions options, CancellationToken ct)
    {
        var mails = new List<MailCopy>();
        MailFetchCursor cursor = null;

        while (true)
        {
            var page = cursor == null
                ? await mailService.FetchMailPageAsync(options, null, ct).ConfigureAwait(false)
                : await mailService.FetchMailPageAsync(options, cursor, ct).ConfigureAwait(false);

            mails.AddRange(page.Items);

            // Stops when the provider reports no more pages or gives no cursor to continue from; a
            // provider that keeps reporting more with a cursor keeps this loop going.
            if (!page.HasMore || page.NextCursor == null) break;

            cursor = page.NextCursor;
        }

        return mails;
    }

    /// <summary>
    /// Provider search matches a substring and cannot distinguish "linkedin.com" from "notlinkedin.com",
    /// and no provider searches the display name at all. The classification proposes a sender; the
    /// mail's own address decides.
    /// </summary>
    private static bool MatchesSender(MailCopy mail, MailQuery query)
    {
        if (query.SenderAddresses.Count == 0 && query.SenderDomains.Count == 0 && string.IsNullOrWhiteSpace(query.SenderWords))
            return true;

        var address = mail.FromAddress?.Trim() ?? string.Empty;
        var domain = address.Contains('@') ? address[(address.LastIndexOf('@') + 1)..] : string.Empty;

        bool accepted = query.SenderAddresses.Any(wanted => SameAddress(wanted, address))
            || query.SenderDomains.Any(wanted => DomainMatches(domain, wanted))
            || (!string.IsNullOrWhiteSpace(query.SenderWords) && FitsWords(query.SenderWords, mail.FromName, address));

        // Negation applies to the whole sender test, so "not from X" keeps every mail whose
        // address, domain and words all fail to match.
        return query.Negated ? !accepted : accepted;
    }

    private static bool DomainMatches(string domain, string wanted)
    {
        var normalised = wanted.Trim().TrimStart('@');

        // Matches the domain itself or any subdomain of it: "mail.linkedin.com" fits
        // "linkedin.com", but "notlinkedin.com" does not, because the suffix must start with a
        // dot. An empty wanted domain or a sender without '@' never matches.
        return domain.Length > 0
            && normalised.Length > 0
            && (string.Equals(domain, normalised, StringComparison.OrdinalIgnoreCase)
                || domain.EndsWith("." + normalised, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A recipient is part of the mail's content, so sync does not store it. It is read from the
    /// mail's MIME instead.
    /// </summary>
    private async Task<List<MailCopy>> FilterByRecipientsAsync(List<MailCopy> mails, IReadOnlyList<string> recipients, CancellationToken ct)
    {
        var kept = new List<MailCopy>();

        // Reading MIME costs one load per mail, so only the first 200 of the already ordered
        // results are checked. With Limit 10 and 500 candidates, mails 201 to 500 can never be
        // returned even when they match.
        foreach (var mail in mails.Take(200))
        {
            var mime = await ReadMimeAsync(mail, ct).ConfigureAwait(false);
            if (mime is null) continue;

            // Only the address is compared; display names in the headers are ignored, so a
            // recipient is matched the same way a sender address is.
            var addresses = mime.To.Mailboxes.Concat(mime.Cc.Mailboxes).Concat(mime.Bcc.Mailboxes)
                .Select(mailbox => mailbox.Address);

            if (addresses.Any(address => recipients.Any(wanted => SameAddress(wanted, address))))
                kept.Add(mail);
        }

        return kept;
    }

    /// <summary>
    /// The device sender-kind domain mirrors the runtime one but lives in its own namespace; the
    /// name of each value is one vocabulary, so the two convert by name.
    /// </summary>
    private static T ToDeviceSenderKind<T>(T sample, SenderKind kind) where T : struct, Enum
        => Enum.TryParse(kind.ToString(), ignoreCase: true, out T value) ? value : sample;

    private static bool MatchesSenderKind(MailCopy mail, SenderKind kind)
        => kind == SenderKind.Any || MailSenderClassifier.Matches(ToDeviceSenderKind(MailSearchCriteria.Empty.SenderKind, kind), mail.FromAddress, mail.FromName);

    private static ItemRef Ref(MailCopy mail)
        => new(mail.IsDraft ? ItemKind.Draft : ItemKind.Mail, mail.AssignedAccount?.Id, mail.UniqueId.ToString());

    private static List<ItemRef> Refs(IEnumerable<MailCopy> mails) => mails.Select(Ref).ToList();

    private async Task<StepOutcome> RunMailOperationAsync(ResolvedStep step, PlanRun run, MailOperation operation, string template, CancellationToken ct)
    {
        var mails = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);
        if (mails.Count == 0) return NothingMatched(step, Translator.VoiceIssue_NoMails);

        var refused = await QueueMailOperationAsync(operation, mails).ConfigureAwait(false);
        if (refused is not null) return Failed(step, refused);

        return Done(step, Refs(mails), string.Format(CultureInfo.CurrentCulture, template, CountText(mails.Count)));
    }

    private async Task<string?> QueueMailOperationAsync(MailOperation operation, List<MailCopy> mails, MailItemFolder? target = null)
    {
        // The target folder is only passed for a move; other operations use the shorter request.
        var request = target is null
            ? new MailOperationPreperationRequest(operation, mails)
            : new MailOperationPreperationRequest(operation, mails, false, target);

        return RefusalReason(await requestDelegator.ExecuteWithResultAsync(request).ConfigureAwait(false));
    }

    /// <summary>
    /// Moving to a folder uses the same queued operation the user's own "move to folder"
    /// runs. A folder that is not a move target is refused rather than failing inside the
    /// server operation.
    /// </summary>
    private async Task<StepOutcome> MoveToFolderAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        if (step.Args is not MailChangeArgs { DestinationFolderId: Guid destinationId })
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Folder));

        var mails = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);
        if (mails.Count == 0) return NothingMatched(step, Translator.VoiceIssue_NoMails);

        var destination = await folderService.GetFolderAsync(destinationId).ConfigureAwait(false);

        if (destination is null || !destination.IsMoveTarget)
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Folder));

        // A mail already in the destination folder is not "moved" anywhere.
        var moving = mails.Where(mail => mail.AssignedAccount!.Id == destination.MailAccountId
            && mail.FolderId != destination.Id).ToList();

        // Everything matched was already in the destination or in another account, so nothing is
        // queued.
        if (moving.Count == 0)
            return Failed(step, Translator.VoiceResult_NoMailsLeft);

        var refused = await QueueMailOperationAsync(MailOperation.Move, moving, destination).ConfigureAwait(false);
        if (refused is not null) return Failed(step, refused);

        return Done(step, Refs(moving), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Moved,
            CountText(moving.Count), Plain(destination.ResolvedDisplayName ?? string.Empty)));
    }

    private async Task<StepOutcome> MoveToInboxTabAsync(ResolvedStep step, PlanRun run, bool focused, CancellationToken ct)
    {
        var all = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);
        if (all.Count == 0) return NothingMatched(step, Translator.VoiceIssue_NoMails);

        // Focused and Other tabs exist only for providers whose traits report support; mails of
        // other accounts are dropped silently when at least one mail remains.
        var mails = all.Where(mail =>
        {
            var account = mail.AssignedAccount;
            return account is not null && providers.GetTraits(account.ProviderType).SupportsFocusedInbox;
        }).ToList();

        if (mails.Count == 0)
            return Failed(step, Translator.VoiceIssue_FocusedOutlookOnly);

        if (step.Args is MailChangeArgs { Always: true })
        {
            // An "always" rule is per sender, so one mail per address is enough; addresses are
            // compared trimmed and lower-cased, and all mails without an address count as one
            // sender.
            var bySender = mails.DistinctBy(mail => mail.FromAddress?.Trim().ToLowerInvariant()).ToList();

            var refused = await QueueMailOperationAsync(focused ? MailOperation.AlwaysMoveToFocused : MailOperation.AlwaysMoveToOther, bySender).ConfigureAwait(false);
            if (refused is not null) return Failed(step, refused);

            // The confirmation names at most three senders, though the rule is queued for all of
            // them.
            var names = string.Join(", ", bySender.Select(mail => Plain(SenderName(mail))).Take(3));

            // The result refers to every matched mail, not only the one mail per sender the rule
            // was queued with.
            return Done(step, Refs(mails), string.Format(CultureInfo.CurrentCulture, focused ? Translator.VoiceResult_AlwaysFocused : Translator.VoiceResult_AlwaysOther, names));
        }

        var singleRefused = await QueueMailOperationAsync(focused ? MailOperation.SetFocused : MailOperation.SetOther, mails).ConfigureAwait(false);
        if (singleRefused is not null) return Failed(step, singleRefused);

        return Done(step, Refs(mails), string.Format(CultureInfo.CurrentCulture, focused ? Translator.VoiceResult_MovedToFocused : Translator.VoiceResult_MovedToOther, CountText(mails.Count)));
    }
}
