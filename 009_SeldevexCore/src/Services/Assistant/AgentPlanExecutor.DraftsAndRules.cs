using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using Serilog;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Messaging.Server;
using Seldevex.Core.Domain.Models.Intelligence;
using Seldevex.Core.Domain.Models.Launch;
using Seldevex.Core.Domain.Models.Synchronization;
using Seldevex.Mail.AI.Abstractions;
using Seldevex.Services.Extensions;
using Seldevex.Services.Interfaces;
using Seldevex.Services.Models.MailItem;

namespace Seldevex.Core.Services.Assistant;

public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
{
    /// <summary>
    /// Creates an outgoing mail, saves it in the Drafts folder through the normal mail pipeline and opens it in a compose editor,
    /// where it can be adjusted and sent. It is never sent here.
    /// </summary>
    private async Task<StepOutcome> CreateDraftAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        if (step.Args is not StepArgs.DraftArgs draft) return Failed(step, Translator.VoiceIssue_MissingDetails);
        if (Host is not IAgentPlanHost host) return Failed(step, Translator.VoiceResult_LaunchUnavailable);

        var accounts = await AccountsAsync(run).ConfigureAwait(false);
        // An unnamed account falls back to the only account there is; with two or more accounts
        // and no match the step fails rather than picking one.
        var account = await AccountAsync(run, draft.AccountId).ConfigureAwait(false) ?? (accounts.Count == 1 ? accounts[0] : null);
        if (account == null) return Failed(step, Translator.VoiceIssue_AccountUnnamed);

        // An instruction without recipients may name the people in an earlier step — "email the mail about the report to Mark".
        var to = draft.To.ToList();
        // Recipients are taken from the earlier step only when the instruction named none itself;
        // named recipients always win.
        if (to.Count == 0 && step.Target is StepTarget.FromStep { N: var n, Part: var part })
        {
            to = await PeopleOfStepAsync(run, n, part, ct).ConfigureAwait(false);
        }

        var extras = new List<string>();
        if (draft.Cc.Count > 0) extras.Add("cc=" + Uri.EscapeDataString(string.Join(",", draft.Cc.Select(person => person.Address))));
        if (draft.Bcc.Count > 0) extras.Add("bcc=" + Uri.EscapeDataString(string.Join(",", draft.Bcc.Select(person => person.Address))));
        if (!string.IsNullOrWhiteSpace(draft.Subject)) extras.Add("subject=" + Uri.EscapeDataString(draft.Subject.Trim()));
        // The body travels inside a mailto query and is read as HTML, so it is HTML-encoded first
        // and each line break (CRLF or LF) becomes <br>; "a<b\r\nc" arrives as "a&lt;b<br>c".
        if (draft.Body is { Text.Length: > 0 } body) extras.Add("body=" + Uri.EscapeDataString(WebUtility.HtmlEncode(body.Text.Trim()).Replace("\r\n", "\n").Replace("\n", "<br>")));

        // Each recipient address is escaped on its own and joined with raw commas, so the commas
        // still separate addresses; Cc and Bcc are escaped as one joined string instead.
        var uri = "mailto:" + string.Join(",", to.Select(person => Uri.EscapeDataString(person.Address))) + (extras.Count > 0 ? "?" + string.Join("&", extras) : string.Empty);
        var options = new DraftCreationOptions
        {
            Reason = DraftCreationReason.Empty,
            MailToUri = new MailToUri(uri)
        };

        var draftMailCopy = await CreateAndOpenDraftAsync(host, account, options, null, message =>
        {
            // Put back each recipient's display name, which the mailto link does not carry.
            foreach (var (list, people) in new[] { (message.To, to), (message.Cc, draft.Cc.ToList()), (message.Bcc, draft.Bcc.ToList()) })
            {
                foreach (var person in people.Where(on => !string.IsNullOrWhiteSpace(on.Name)))
                {
                    // Display names are matched to mailboxes by address, so a recipient whose
                    // address did not survive the mailto parsing keeps no name and is left as it
                    // is.
                    var index = list.Mailboxes.ToList().FindIndex(mailbox => SameAddress(mailbox.Address, person.Address));
                    if (index >= 0) list[index] = new MailboxAddress(person.Name, person.Address);
                }
            }
        }).ConfigureAwait(false);

        // Later steps that refer to this step by number read the new draft from here.
        run.Mails[step.N] = [draftMailCopy];

        return Done(step, [new ItemRef(ItemKind.Mail, account.Id, draftMailCopy.UniqueId.ToString())],
            to.Count > 0 ? string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_DraftOpened, string.Join(", ", to.Select(person => Plain(person.Name ?? person.Address)))) : Translator.VoiceResult_EmptyDraftOpened);
    }

    /// <summary>
    /// Opens a reply, reply-all or forward of the parent conversation, again without sending. The original message goes
    /// along as the referenced message.
    /// </summary>
    private async Task<StepOutcome> CreateReplyDraftAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        if (Host is not IAgentPlanHost host) return Failed(step, Translator.VoiceResult_LaunchUnavailable);

        var mails = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);
        var mail = mails.FirstOrDefault();
        if (mail?.AssignedAccount is not { } account) return NothingMatched(step, Translator.VoiceIssue_NoMails);

        var information = await ReadMimeInformationAsync(mail, ct).ConfigureAwait(false);
        // A reply needs the original message's MIME content; a mail whose content is not
        // downloaded cannot be replied to.
        if (information?.MimeMessage == null) return Failed(step, Translator.VoiceResult_MailNotDownloaded);

        var args = step.Args as StepArgs.DraftArgs;
        // Missing args or kind fall back to the enum default, which the switch below treats as a
        // plain reply.
        var kind = args?.Kind ?? default;
        var options = new DraftCreationOptions
        {
            Reason = kind switch
            {
                ReplyKind.ReplyAll => DraftCreationReason.ReplyAll,
                ReplyKind.Forward => DraftCreationReason.Forward,
                _ => DraftCreationReason.Reply
            },
            InitialBodyText = args?.Body?.Text ?? string.Empty,
            ReferencedMessage = new ReferencedMessage { MimeMessage = information.MimeMessage, MailCopy = mail }
        };

        var subject = Subject(mail);

        if (kind == ReplyKind.Forward)
        {
            // Only a forward takes recipients from the step; replies get theirs from the
            // referenced message.
            var to = args?.To ?? [];
            var cc = args?.Cc ?? [];
            var forward = await CreateAndOpenDraftAsync(host, account, options, mail, message =>
            {
                message.To.AddRange(to.Select(person => new MailboxAddress(person.Name ?? person.Address, person.Address)));
                message.Cc.AddRange(cc.Select(person => new MailboxAddress(person.Name ?? person.Address, person.Address)));
            }).ConfigureAwait(false);

            run.Mails[step.N] = [forward];

            return Done(step, [new ItemRef(ItemKind.Mail, account.Id, forward.UniqueId.ToString())],
                to.Count > 0 ? string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_ForwardOpened, subject, string.Join(", ", to.Select(person => Plain(person.Name ?? person.Address)))) : string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_ForwardDraftOpened, subject));
        }

        var reply = await CreateAndOpenDraftAsync(host, account, options, mail).ConfigureAwait(false);

        run.Mails[step.N] = [reply];

        return Done(step, [new ItemRef(ItemKind.Mail, account.Id, reply.UniqueId.ToString())],
            string.Format(CultureInfo.CurrentCulture, kind == ReplyKind.ReplyAll ? Translator.VoiceResult_ReplyAllOpened : Translator.VoiceResult_ReplyOpened, Plain(SenderName(mail))));
    }

    /// <summary>
    /// Runs the same pipeline a draft made in Seldevex would take: the message is placed in the account's Drafts folder, the
    /// new draft copy is queued on the server, and the composer is opened on it.
    /// </summary>
    private async Task<MailCopy> CreateAndOpenDraftAsync(IAgentPlanHost host, MailAccount account, DraftCreationOptions options, MailCopy referenceMail, Action<MimeMessage> adjust = null)
    {
        // Without a Drafts folder there is nowhere to place the message, so this throws instead of
        // returning a failed outcome.
        var drafts = await folderService.GetSpecialFolderByAccountIdAsync(account.Id, SpecialFolderType.Draft).ConfigureAwait(false)
            ?? throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_NoSpecialFolder, AccountTitle(account), Translator.VoiceStep_Folder_Drafts));

        var (draftMailCopy, draftBase64) = await mailService.CreateDraftAsync(account.Id, options).ConfigureAwait(false);

        if (adjust != null)
        {
            // The adjustments are made to a parsed copy of the draft, which is then saved to the
            // mime file and re-encoded, so the stored file and the request queued below carry the
            // same message.
            var message = MimeExtensions.GetMimeMessageFromBase64(draftBase64);
            adjust(message);

            await mimeFileService.SaveMimeMessageAsync(draftMailCopy.FileId, message, account.Id).ConfigureAwait(false);

            draftBase64 = MimeExtensions.GetBase64MimeMessage(message);
        }

        var request = referenceMail == null
            ? new DraftPreparationRequest(account, draftMailCopy, draftBase64, options.Reason, default(MailCopy))
            : new DraftPreparationRequest(account, draftMailCopy, draftBase64, options.Reason, referenceMail);

        // The draft is queued on the server before the composer opens, matching the order of a
        // draft made in the app.
        await requestDelegator.ExecuteAsync(request).ConfigureAwait(false);

        // Only filled in when empty, so an account already assigned by the mail service is kept.
        draftMailCopy.AssignedAccount ??= account;

        await host.OpenDraftAsync(account, draftMailCopy).ConfigureAwait(false);

        return draftMailCopy;
    }

    /// <summary>
    /// Reverts the latest queued Seldevex action for the accounts a step was about.
    /// </summary>
    private async Task<StepOutcome> UndoAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        var manager = services.GetService<ISynchronizationManager>();
        if (manager == null) return Failed(step, Translator.VoiceResult_NothingToUndo);

        var undone = 0;
        var accounts = await StepAccountsAsync(step, run).ConfigureAwait(false);
        foreach (var account in accounts)
        {
            // Checked between accounts so a cancelled run stops before undoing any further
            // account.
            ct.ThrowIfCancellationRequested();
            try
            {
                // Counts only accounts whose undo actually reverted something; if none did, the
                // step fails with "nothing to undo".
                if (await manager.UndoLatestQueuedAction(account.Id).ConfigureAwait(false)) undone++;
            }
            catch (InvalidOperationException exception)
            {
                Log.Debug(exception, "Undo is not available for an assistant step.");
            }
        }

        return undone == 0 ? Failed(step, Translator.VoiceResult_NothingToUndo) : Done(step, ItemRefsOf(step.Target), Translator.VoiceResult_Undone);
    }

    /// <summary>
    /// Asks Seldevex to synchronize the step's accounts with the server.
    /// </summary>
    private async Task<StepOutcome> SyncMailAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        var accounts = await StepAccountsAsync(step, run).ConfigureAwait(false);
        if (accounts.Count == 0) return Failed(step, Translator.VoiceIssue_AccountUnnamed);

        foreach (var account in accounts)
        {
            // Fire-and-forget: the step reports the sync as started, not finished.
            messenger.Send(new NewMailSynchronizationRequested(new MailSynchronizationOptions { AccountId = account.Id, Type = MailSynchronizationType.FullFolders }));
        }

        return Done(step, accounts.Select(account => ItemRef.Account(account.Id)),
            string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_SyncStarted, Plain(AccountsLabel(accounts))));
    }

    private async Task<SeldevexIntelligenceContext> CreateIntelligenceContextAsync(MailCopy mail, MailAccount account, CancellationToken ct)
    {
        var information = await ReadMimeInformationAsync(mail, ct).ConfigureAwait(false);
        var body = information?.MimeMessage?.HtmlBody;
        // Mails with only a text body are HTML-encoded so the context always carries an HTML body;
        // with neither body there is no context and null is returned.
        if (string.IsNullOrWhiteSpace(body)) body = information?.MimeMessage?.TextBody is { } text ? WebUtility.HtmlEncode(text) : body;
        if (string.IsNullOrWhiteSpace(body)) return null;

        return new SeldevexIntelligenceContext(
            $"{account.Id:N}:{mail.UniqueId:N}",
            account.Id,
            mail.UniqueId,
            mail.FileId,
            mail.Id,
            account.Address,
            account.ProviderType,
            account.Preferences?.IsSemanticIndexingEnabled ?? false,
            mail.Subject ?? string.Empty,
            SenderName(mail),
            new DateTimeOffset(DateTime.SpecifyKind(mail.CreationDate, DateTimeKind.Utc)),
            body,
            default(MailContentProjection),
            default(MailContentProjection),
            mail.IntelligenceMetadata);
    }

    /// <summary>
    /// Creates a mail rule on the account's Inbox and opens it in the rule editor for review. The rule is not run on the
    /// mail already in the folder.
    /// </summary>
    private async Task<StepOutcome> CreateMailRuleAsync(ResolvedStep step, CancellationToken ct)
    {
        // A rule with no actions would do nothing, so it is rejected like an instruction that was
        // not understood.
        if (step.Args is not StepArgs.MailRuleArgs rule || rule.Actions.Count == 0) return Failed(step, Translator.VoiceIssue_NotUnderstood);

        var account = await accountService.GetAccountAsync(rule.AccountId).ConfigureAwait(false);
        if (account == null) return Failed(step, Translator.VoiceIssue_AccountUnnamed);

        var inbox = await folderService.GetSpecialFolderByAccountIdAsync(account.Id, SpecialFolderType.Inbox).ConfigureAwait(false);
        // Rules run on the Inbox by its remote id, so an Inbox without one cannot carry a rule.
        if (string.IsNullOrWhiteSpace(inbox?.RemoteFolderId)) return Failed(step, Translator.AssistantIssue_RuleNoInbox);

        // Moving mail away while also doing something to it strands one half of the request, so the moves become their own rule.
        var moves = rule.Actions.Where(action => IsFolderChanging(action.Type)).ToList();
        // A mail can only be moved once, so two folder-changing actions in one request cannot both
        // be honoured.
        if (moves.Count > 1) return Failed(step, Translator.AssistantIssue_RuleTwoMoves);

        var groups = new List<List<MailRuleAction>>();
        var others = rule.Actions.Where(action => !IsFolderChanging(action.Type)).ToList();
        // Non-move actions go first, so the first rule created, which is the one opened for
        // review, does something to mail before any rule moves it away.
        if (others.Count > 0) groups.Add(others);
        if (moves.Count > 0) groups.Add(moves);

        var name = !string.IsNullOrWhiteSpace(rule.Name) ? rule.Name.Trim() : Gloss(step);
        var filters = services.GetRequiredService<IMailFilterService>();

        MailFilter first = null;

        foreach (var group in groups)
        {
            var actions = new List<MailFilterAction>();

            foreach (var action in group)
            {
                var (remoteId, missing) = await RuleTargetAsync(account.Id, action).ConfigureAwait(false);
                // One unresolved target folder fails the whole step; rules from earlier groups
                // that were already saved stay in place.
                if (missing) return Failed(step, Translator.AssistantIssue_RuleFolderMissing);

                actions.Add(new MailFilterAction { Id = Guid.NewGuid(), Order = actions.Count, Type = action.Type, TargetRemoteFolderId = remoteId });
            }

            // Conditions with a blank value are dropped and the rest renumbered from 0; every
            // group gets the same conditions.
            var conditions = rule.Conditions
                .Where(c => !string.IsNullOrWhiteSpace(c.Value))
                .Select((c, i) => new MailFilterCondition { Id = Guid.NewGuid(), Order = i, Field = c.Field, Operator = c.Operator, Value = c.Value })
                .ToList();

            var now = DateTime.UtcNow;
            var filter = new MailFilter
            {
                Id = Guid.NewGuid(),
                MailAccountId = account.Id,
                ManagementType = MailFilterManagementType.User,
                Name = groups.Count > 1 ? $"{name} ({groups.IndexOf(group) + 1})" : name,
                SourceRemoteFolderId = inbox.RemoteFolderId,
                MatchMode = rule.Match,
                IsEnabled = true,
                IsSeldevexCreated = true,
                CreatedAtUtc = now,
                UpdatedAtUtc = now,
                Conditions = conditions,
                Actions = actions
            };

            await filters.CreateFilterAsync(filter, ct).ConfigureAwait(false);

            first ??= filter;
        }

        // Only the first rule is opened in the editor; without a host the rules are still saved.
        if (first != null && Host is { } host) await host.OpenMailRuleAsync(account.Id, first.Id).ConfigureAwait(false);

        return Done(step, [], string.Format(CultureInfo.CurrentCulture, Translator.AssistantResult_RuleCreated, name));
    }

    /// <summary>
    /// Deleting counts as folder-changing here too, so they are split off and limited to one
    /// per request like the moves.
    /// </summary>
    private static bool IsFolderChanging(MailFilterActionType type) =>
        type is MailFilterActionType.MoveToFolder or MailFilterActionType.Archive or MailFilterActionType.AlwaysMoveToJunk or MailFilterActionType.Delete or MailFilterActionType.PermanentlyDelete;
}
