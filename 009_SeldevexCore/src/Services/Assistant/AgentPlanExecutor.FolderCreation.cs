using System;
using System.Globalization;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Requests.Folder;

namespace Seldevex.Core.Services.Assistant;

public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
{
    // Creates a root folder, or a sub folder when the step names a parent folder.
    private async Task<StepOutcome> CreateFolderAsync(PlanRun run, ResolvedStep step, StepArgs.FolderArgs? args)
    {
        // Name wins over NewName; both are trimmed, so a name of only spaces counts as missing.
        var name = args?.Name?.Trim() is { Length: > 0 } trimmedName ? trimmedName : args?.NewName?.Trim();
        if (string.IsNullOrWhiteSpace(name))
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_FolderName));

        // When ParentFolderId is given but the lookup returns null, the step falls back to
        // creating a root folder.
        MailItemFolder? parent = null;
        if (args?.ParentFolderId is { } parentId)
            parent = await folderService.GetFolderAsync(parentId).ConfigureAwait(false);

        var accounts = await AccountsAsync(run).ConfigureAwait(false);
        // A found parent decides the account, so the new folder always lands in the parent's
        // account whatever AccountId says.
        Guid? accountId = parent == null ? args?.AccountId : parent.MailAccountId;
        // With no account resolved, the only account is used when exactly one exists; otherwise
        // the user is asked to name one.
        var account = await AccountAsync(run, accountId).ConfigureAwait(false)
            ?? (accounts.Count == 1 ? accounts[0] : null);
        if (account == null)
            return Failed(step, Translator.VoiceIssue_AccountUnnamed);

        IRequestBase request = parent == null
            ? new CreateRootFolderRequest(new MailItemFolder { MailAccountId = account.Id }, name)
            : new CreateSubFolderRequest(parent, name);
        await requestDelegator.ExecuteAsync(account.Id, new IRequestBase[] { request }).ConfigureAwait(false);

        // Only the parent is reported as a touched item; a root folder reports none.
        ItemRef[] ids = parent == null
            ? Array.Empty<ItemRef>()
            : new[] { ItemRef.Folder(parent.MailAccountId, parent.Id) };
        return Done(step, ids, string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_FolderCreated, Plain(name)));
    }
}
