using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using Seldevex.Agent.Runtime.Plan;
using static Seldevex.Agent.Runtime.Plan.StepArgs;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Misc;
using Seldevex.Core.Domain.Models.Intelligence;
using Seldevex.Core.Domain.Models.Platform;
using Seldevex.Core.Domain.Models.Reader;
using Seldevex.Mail.AI.Abstractions;
using Seldevex.Core.Requests.Mail;
using Seldevex.Services.Models.MailItem;
using Seldevex.Services.Extensions;

namespace Seldevex.Core.Services.Assistant;

// The mail step handlers: pins and categories go through the mail services,
// draft sends route through the send preparation request, and the intelligence
// steps use the Seldevex Intelligence coordinator.
public sealed partial class AgentPlanExecutor
{
    #region Mail flags, folders and categories

    private async Task<StepOutcome> PinMailsAsync(ResolvedStep step, PlanRun run, bool pin, CancellationToken ct)
    {
        var mails = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);
        if (mails.Count is 0)
        {
            return NothingMatched(step, Translator.VoiceIssue_NoMails);
        }

        // Duplicate ids are removed before the pin change, but the reply counts every resolved
        // mail, duplicates included.
        var uniqueIds = mails.Select(mail => mail.UniqueId).Distinct().ToList();
        await mailService.ChangePinnedStatusAsync(uniqueIds, pin).ConfigureAwait(false);

        var formatted = string.Format(CultureInfo.CurrentCulture, pin ? Translator.VoiceResult_Pinned : Translator.VoiceResult_Unpinned, CountText(mails.Count));

        return Done(step, Refs(mails), formatted);
    }

    private async Task<StepOutcome> CategorizeMailsAsync(ResolvedStep step, PlanRun run, bool assign, CancellationToken ct)
    {
        // The category id must be present in the step arguments; without it the step fails before
        // any mail is resolved.
        if (step.Args is not MailChangeArgs { CategoryId: { } categoryId })
        {
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Category));
        }

        var mails = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);

        if (mails.Count == 0)
        {
            return NothingMatched(step, Translator.VoiceIssue_NoMails);
        }

        var category = await mailCategoryService.GetCategoryAsync(categoryId).ConfigureAwait(false);

        if (category == null)
        {
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Category));
        }

        // A provider category can only be shared by mails of the same account.
        var unique = mails.Where(mail => mail.AssignedAccount.Id == category.MailAccountId).DistinctBy(mail => mail.UniqueId).ToList();

        if (unique.Count is 0)
        {
            return Failed(step, Translator.VoiceResult_NoMailsLeft);
        }

        var uniqueIds = unique.Select(mail => mail.UniqueId).ToList();

        if (assign)
        {
            await mailCategoryService.AssignCategoryAsync(category.Id, uniqueIds).ConfigureAwait(false);
        }
        else
        {
            await mailCategoryService.UnassignCategoryAsync(category.Id, uniqueIds).ConfigureAwait(false);
        }

        // Providers that sync categories also need the change on the server.
        if (providers.GetTraits(unique[0].AssignedAccount.ProviderType).SupportsCategorySync)
        {
            var requests = new List<IRequestBase>();

            foreach (var mail in unique)
            {
                // Passing the current category names lets the request rebuild the full set for the
                // server; a null result is treated as no categories.
                var existing = await mailCategoryService.GetCategoryNamesForMailAsync(mail.UniqueId).ConfigureAwait(false) ?? [];
                requests.Add(new MailCategoryAssignmentRequest(mail, category.Id, category.Name, existing, assign));
            }

            // The server requests run after the local change and are sent in one batch under the
            // category's account.
            await requestDelegator.ExecuteAsync(category.MailAccountId, requests).ConfigureAwait(false);
        }

        var formatted = string.Format(CultureInfo.CurrentCulture,
                                      assign ? Translator.VoiceResult_Categorized : Translator.VoiceResult_Uncategorized,
                                      CountText(unique.Count),
                                      Plain(category.Name ?? string.Empty));

        return Done(step, Refs(unique), formatted);
    }

    #endregion

    #region Summarize and translate

    // Both steps build the same intelligence context the reading window uses
    // and hand it to the Seldevex Intelligence coordinator.
    private async Task<StepOutcome> SummarizeAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        // Summaries need a concrete mail target; a step with no target fails with a hint to open a
        // mail instead of summarizing whatever resolves.
        if (step.Target is StepTarget.None)
        {
            return Failed(step, Translator.VoiceResult_SummarizeOpenMail);
        }

        // Only the first resolved mail is summarized; a mail without an assigned account counts as
        // no match.
        var mail = (await ResolveMailsAsync(step, run, ct).ConfigureAwait(false)).FirstOrDefault();
        if (mail?.AssignedAccount is not { } account)
        {
            return NothingMatched(step, Translator.VoiceIssue_NoMails);
        }

        var coordinator = services.GetService<ISeldevexIntelligenceCoordinator>();
        if (coordinator is null)
        {
            return Failed(step, Translator.VoiceResult_SummaryUnavailable);
        }

        var context = await CreateIntelligenceContextAsync(mail, account, ct).ConfigureAwait(false);
        if (context is null)
        {
            return Failed(step, Translator.VoiceResult_SummaryUnavailable);
        }

        var result = await coordinator.SummarizeAsync(context, Guid.NewGuid(), ct).ConfigureAwait(false);
        // A success with blank text is treated as a failure, so the user never hears an empty
        // summary.
        if (!result.IsSuccess || string.IsNullOrWhiteSpace(result.Value))
        {
            return Failed(step, result.Error ?? Translator.VoiceResult_SummaryUnavailable);
        }

        return Done(step, new[] { Ref(mail) }, result.Value.Trim());
    }

    // Translates a message into the requested language, else into the saved
    // default, and then opens the message for the user.
    private async Task<StepOutcome> TranslateAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        var mail = (await ResolveMailsAsync(step, run, ct).ConfigureAwait(false)).FirstOrDefault();
        if (mail?.AssignedAccount is not { } account)
        {
            return NothingMatched(step, Translator.VoiceIssue_NoMails);
        }

        var coordinator = services.GetService<ISeldevexIntelligenceCoordinator>();
        if (coordinator is null)
        {
            return Failed(step, Translator.VoiceResult_TranslationUnavailable);
        }

        var context = await CreateIntelligenceContextAsync(mail, account, ct).ConfigureAwait(false);
        if (context is null)
        {
            return Failed(step, Translator.VoiceResult_TranslationUnavailable);
        }

        // A non-empty requested language is trimmed and used; otherwise the saved default
        // translation language applies.
        var language = step.Args is MailChangeArgs { Language: { Length: > 0 } requested }
            ? requested.Trim()
            : preferencesService.AiDefaultTranslationLanguageCode;

        var result = await coordinator.TranslateAsync(context, Guid.NewGuid(), null, language, ct).ConfigureAwait(false);
        if (!result.IsSuccess || result.Value is null)
        {
            return Failed(step, result.Error ?? Translator.VoiceResult_TranslationUnavailable);
        }

        // Blank segments are dropped before joining, and when nothing remains the reply falls back
        // to a line naming the subject and the language.
        var text = string.Join(Environment.NewLine, result.Value.Translations.Select(segment => segment.Text).Where(segment => !string.IsNullOrWhiteSpace(segment))).Trim();

        // The mail is opened only when a host is attached; without one the translation is still
        // returned.
        if (Host is { } host)
        {
            await host.OpenMailAsync(mail).ConfigureAwait(false);
        }

        return Done(step,
            new[] { Ref(mail) },
            text.Length > 0 ? text : string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Translated, Subject(mail), LanguageName(language)));
    }

    // Requests processing for each resolved mail, up to MaxAnalyzedMails; the
    // spoken line reports how many were analyzed.
    private async Task<StepOutcome> AnalyzeMailsAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        var mails = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);
        if (mails.Count == 0)
        {
            return NothingMatched(step, Translator.VoiceIssue_NoMails);
        }

        var coordinator = services.GetService<ISeldevexIntelligenceCoordinator>();
        if (coordinator is null)
        {
            return Failed(step, Translator.VoiceResult_AnalysisUnavailable);
        }

        var analyzed = new List<MailCopy>();
        string? error = null;

        // At most MaxAnalyzedMails mails are processed, and the reported count covers only those
        // that succeeded, so 12 resolved mails with a limit of 10 and one failure report 9.
        foreach (var mail in mails.Take(MaxAnalyzedMails))
        {
            if (mail.AssignedAccount is not { } account)
            {
                continue;
            }

            var context = await CreateIntelligenceContextAsync(mail, account, ct).ConfigureAwait(false);
            if (context is null)
            {
                continue;
            }

            try
            {
                await coordinator.RequestProcessingAsync(context, ct).ConfigureAwait(false);

                analyzed.Add(mail);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Serilog.Log.Warning(ex, "Seldevex Intelligence could not analyze a mail for an assistant step.");

                // Only the first error is kept, and it is translated for the user. It is shown
                // only when no mail was analyzed at all.
                if (error == null)
                {
                    error = SeldevexAccountApiErrorTranslator.Translate(ex.Message);
                }
            }
        }

        if (analyzed.Count == 0)
        {
            return Failed(step, error ?? Translator.VoiceResult_AnalysisUnavailable);
        }

        return Done(step, Refs(analyzed), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Analyzed, CountText(analyzed.Count)));
    }

    private async Task<StepOutcome> CopyCodeAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        var mails = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);
        if (mails.Count == 0)
        {
            return NothingMatched(step, Translator.VoiceIssue_NoMails);
        }

        // At most five mails are read. The first code found wins and ends the step, so later mails
        // are never examined.
        foreach (var mail in mails.Take(5))
        {
            var message = await ReadMimeAsync(mail, ct).ConfigureAwait(false);
            if (message is null)
            {
                continue;
            }

            // The plain-text body is tried first, then the HTML body reduced to text, then the
            // subject.
            var code = VerificationCodeExtractor.TryExtract(message.TextBody)
                       ?? VerificationCodeExtractor.TryExtract(VerificationCodeExtractor.ToPlainText(message.HtmlBody))
                       ?? VerificationCodeExtractor.TryExtract(message.Subject);
            if (code is null)
            {
                continue;
            }

            // The clipboard is looked up only after a code is found, so a missing clipboard
            // service reports unavailability only when there was something to copy.
            var clipboard = services.GetService<IClipboardService>();
            if (clipboard is null)
            {
                return Failed(step, Translator.VoiceResult_ClipboardUnavailable);
            }

            var copied = await clipboard.CopyTextAsync(code, ct).ConfigureAwait(false);

            return copied.IsSuccess
                ? Done(step, new[] { Ref(mail) }, string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_CodeCopied, code, Subject(mail)))
                : Failed(step, copied.ErrorMessage ?? Translator.VoiceResult_ClipboardUnavailable);
        }

        return Failed(step, Translator.VoiceResult_NoCode);
    }

    private async Task<StepOutcome> UnsubscribeAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        var mails = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);

        if (mails.Count is 0)
        {
            return NothingMatched(step, Translator.VoiceIssue_NoMails);
        }

        var unsubscription = services.GetService<IUnsubscriptionService>();
        var unsubscribed = new List<MailCopy>();

        // One mail per sender; mails without a one-click link are skipped.
        foreach (var mail in mails.DistinctBy(mail => mail.FromAddress?.Trim().ToLowerInvariant()))
        {
            // When no unsubscription service is registered, every mail is skipped and the step
            // still ends as Done with the "no unsubscribe" line rather than failing.
            if (unsubscription is null)
            {
                continue;
            }

            var mime = await ReadMimeInformationAsync(mail, ct).ConfigureAwait(false);
            if (mime?.MimeMessage is not { } message)
            {
                continue;
            }

            var unsubscribeInfo = mimeFileService.GetMailRenderModel(message, mime.Path ?? string.Empty, null)?.UnsubscribeInfo;
            // Only a one-click link with an absolute, well-formed HTTP URI is followed;
            // mailto-only or relative links are skipped silently.
            if (unsubscribeInfo is not { IsOneClick: true, HttpLink: { } httpLink } || !Uri.IsWellFormedUriString(httpLink, UriKind.Absolute))
            {
                continue;
            }

            try
            {
                if (await unsubscription.OneClickUnsubscribeAsync(unsubscribeInfo).ConfigureAwait(false))
                {
                    unsubscribed.Add(mail);
                }
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                Serilog.Log.Warning(exception, "A one-click unsubscribe failed for an assistant step.");
            }
        }

        // Failures and skips never fail the step: a partial success lists only the senders
        // actually unsubscribed, de-duplicated by display name ignoring case.
        if (unsubscribed.Count > 0)
        {
            var senders = unsubscribed.Select(mail => Plain(SenderName(mail))).Distinct(StringComparer.CurrentCultureIgnoreCase);

            return Done(step, Refs(unsubscribed), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Unsubscribed, string.Join(", ", senders)));
        }

        // Counts distinct From addresses ignoring case; a null address counts as one sender of its
        // own. With exactly one sender the reply names that sender, otherwise it falls back to the
        // generic line.
        var singleSender = mails.Select(mail => mail.FromAddress).Distinct(StringComparer.OrdinalIgnoreCase).Count() is 1;

        return Done(step, Refs(mails), singleSender ? string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_NoUnsubscribeOne, Plain(SenderName(mails[0]))) : Translator.VoiceResult_NoUnsubscribe);
    }

    private async Task<StepOutcome> SendDraftsAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        var mails = await ResolveMailsAsync(step, run, ct).ConfigureAwait(false);
        // Only drafts that already exist on the server are sent; local-only drafts and non-drafts
        // are ignored, and an empty result fails before any work.
        var drafts = mails.Where(mail => mail.IsDraft && !mail.IsLocalDraft).ToList();

        if (drafts.Count is 0)
        {
            return Failed(step, Translator.VoiceResult_NoDraftsToSend);
        }

        var sent = new List<MailCopy>();

        foreach (var draft in drafts)
        {
            if (draft.AssignedAccount is not { } account || draft.AssignedFolder is not { } draftFolder)
            {
                continue;
            }

            var message = await ReadMimeAsync(draft, ct).ConfigureAwait(false);
            // A draft with no To, Cc or Bcc recipient is skipped rather than sent.
            if (message is null || message.To.Count + message.Cc.Count + message.Bcc.Count is 0)
            {
                continue;
            }

            var alias = await ResolveSendingAliasAsync(account.Id, message).ConfigureAwait(false);
            var sentItemsFolder = await folderService.GetSpecialFolderByAccountIdAsync(account.Id, SpecialFolderType.Sent).ConfigureAwait(false);
            // Drafts are skipped when no alias can send them or the account has no Sent folder;
            // those skips are counted in the "skipped" suffix below.
            if (alias is null || sentItemsFolder is null)
            {
                continue;
            }

            // The send is queued through the send preparation request.
            await requestDelegator.ExecuteAsync(new SendDraftPreparationRequest(draft,
                                                                                alias,
                                                                                sentItemsFolder,
                                                                                draftFolder,
                                                                                account.Preferences,
                                                                                message.GetBase64MimeMessage())).ConfigureAwait(false);

            sent.Add(draft);
        }

        if (sent.Count is 0)
        {
            return Failed(step, Translator.VoiceResult_NoDraftsToSend);
        }

        var formatted = string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_DraftsSent, DraftsText(sent.Count));

        // The skipped count is drafts minus sent, e.g. 5 drafts with 2 skipped reads "3 sent · 2
        // skipped".
        if (sent.Count < drafts.Count)
        {
            formatted += " · " + string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_DraftsSkipped, drafts.Count - sent.Count);
        }

        return Done(step, Refs(sent), formatted);
    }

    // The mail's From address when the account owns it, otherwise the primary alias.
    private async Task<MailAccountAlias?> ResolveSendingAliasAsync(Guid accountId, MimeMessage message)
    {
        // Only the first From mailbox is matched against the account's aliases, ignoring case; an
        // unknown or empty From falls back to the primary alias.
        var from = message.From.Mailboxes.FirstOrDefault()?.Address;

        if (!string.IsNullOrWhiteSpace(from))
        {
            var owned = (await accountService.GetAccountAliasesAsync(accountId).ConfigureAwait(false))
                ?.FirstOrDefault(alias => string.Equals(alias.AliasAddress, from, StringComparison.OrdinalIgnoreCase));

            if (owned is not null)
            {
                return owned;
            }
        }

        return await accountService.GetPrimaryAccountAliasAsync(accountId).ConfigureAwait(false);
    }

    #endregion
}
