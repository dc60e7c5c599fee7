using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Resolve;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Agent.Runtime.Policy;

/// <summary>
/// Assesses a step's risk level, confirmation requirement, and permanence
/// from a per-action baseline, delete promotion, and cross-account escalation.
/// </summary>
public static class PlanPolicy
{
    /// <summary>
    /// An assessment of one step's risk, confirmation requirement, and permanence.
    /// </summary>
    /// <param name="Risk">How risky the step is presumed to be.</param>
    /// <param name="NeedsConfirmation">Whether the user must confirm before execution.</param>
    /// <param name="Permanent">Whether the action permanently discards rather than moves to Trash.</param>
    public sealed record Assessment(RiskLevel Risk, bool NeedsConfirmation, bool Permanent);

    /// <summary>
    /// Count thresholds are inclusive: MarkRead goes High at 200, Archive at 100, Delete and
    /// cross-account changes at 20.
    /// </summary>
    public static Assessment Assess(
        AgentAction action,
        StepTarget target,
        StepArgs? args,
        int? count,
        DomainIndex index)
    {
        // Only the Delete arm (via DeletesFromTrash) and the EmptyFolder check below can set this.
        bool permanent = false;

        // A null AccountId means the target spans every account, which drives the bulk escalation
        // below.
        bool crossAccount = target is StepTarget.Mails { AccountId: null }
                                  or StepTarget.Events { AccountId: null }
                                  or StepTarget.Tasks { AccountId: null };

        // Matches a mail query with no sender, text or limit filter over all folders; combined
        // with crossAccount this is an unfiltered delete of everything.
        bool isCleanSingleMail = target is StepTarget.Mails { Query: { AllFolders: true, Limit: 0 } q }
            && q.SenderAddresses.Count == 0
            && q.SenderDomains.Count == 0
            && q.SenderWords is null
            && q.Text is null;

        // A missing count counts as zero, so count-based thresholds never fire for unknown sizes.
        int c = count ?? 0;

        RiskLevel risk = action switch
        {
            // Reads are always free.
            AgentAction.SearchMail or AgentAction.Summarize or AgentAction.Translate
                or AgentAction.AnalyzeMail or AgentAction.CopyCode
                or AgentAction.FindEvents or AgentAction.JoinMeeting or AgentAction.FindTasks or AgentAction.FindContacts
                or AgentAction.SyncFolder or AgentAction.Undo or AgentAction.SyncMail
                => RiskLevel.None,

            // Read/unread — only large batches matter.
            AgentAction.MarkRead or AgentAction.MarkUnread => c >= 200 ? RiskLevel.High : RiskLevel.Low,

            // Small reversible changes a person performs many times a day.
            AgentAction.Flag or AgentAction.Unflag or AgentAction.MarkNotJunk
                or AgentAction.MoveToFocused or AgentAction.MoveToOther
                or AgentAction.Pin or AgentAction.Unpin
                or AgentAction.Categorize or AgentAction.Uncategorize
                or AgentAction.CreateDraft or AgentAction.CreateReplyDraft
                or AgentAction.CreateEvent or AgentAction.CreateTask or AgentAction.CompleteTask
                or AgentAction.ReopenTask or AgentAction.AddTaskStep or AgentAction.FavoriteContact
                or AgentAction.UnfavoriteContact or AgentAction.CreateContact
                or AgentAction.PinFolder or AgentAction.UnpinFolder
                => RiskLevel.Low,

            // Archive: large batches are High.
            AgentAction.Archive => c >= 100 ? RiskLevel.High : RiskLevel.Medium,

            // Deleting is destructive: a large batch, an unfiltered delete across
            // every account and folder, or a delete from Trash is High; the rest
            // is Medium.
            AgentAction.Delete => c >= 20 || (isCleanSingleMail && crossAccount)
                || DeletesFromTrash(target, index, out permanent) ? RiskLevel.High : RiskLevel.Medium,

            // Semi-confirmed: a mild nudge, not worth a confirmation.
            AgentAction.Unarchive or AgentAction.MoveToFolder or AgentAction.MarkJunk
                or AgentAction.Unsubscribe or AgentAction.UpdateEvent or AgentAction.SetEventShowAs
                or AgentAction.SetEventReminder or AgentAction.UpdateTask or AgentAction.DeleteTask
                or AgentAction.CreateTaskList or AgentAction.RenameTaskList
                or AgentAction.AddContactToList or AgentAction.CategorizeContact
                or AgentAction.MarkFolderRead or AgentAction.RenameFolder or AgentAction.CreateFolder
                => RiskLevel.Medium,

            // Declining is meaningful; accepting is benign.
            AgentAction.RespondToEvent => args is StepArgs.EventChangeArgs { Response: "Decline" }
                ? RiskLevel.High : RiskLevel.Medium,

            AgentAction.DeleteEvent => RiskLevel.High,

            // A rule can bulk-delete future mail.
            AgentAction.CreateMailRule => args is StepArgs.MailRuleArgs { Deletes: true }
                ? RiskLevel.High : RiskLevel.Medium,

            AgentAction.ChangeSetting => RiskLevel.Low,
            AgentAction.OpenView => RiskLevel.None,

            // Destructive operations.
            AgentAction.EmptyFolder or AgentAction.SendDrafts or AgentAction.DeleteTaskList
                or AgentAction.RemoveContactFromList or AgentAction.DeleteContact or AgentAction.DeleteFolder
                => RiskLevel.High,

            _ => RiskLevel.Medium
        };

        // EmptyFolder is inherently permanent.
        if (action is AgentAction.EmptyFolder)
            permanent = true;

        // Only Low and Medium steps can still be escalated.
        bool escalatable = risk is RiskLevel.Low or RiskLevel.Medium;

        // A cross-account bulk change is still a mass change even though it's
        // recoverable — confirm it past the same threshold a delete is held at.
        if (escalatable && crossAccount && !ActionCatalog.Creates(action) &&
            !ActionCatalog.IsFind(action) && c >= 20)
            risk = RiskLevel.High;

        // Confirmation is tied strictly to High risk; Medium never asks, e.g. a 19-item Delete
        // stays Medium and unconfirmed.
        return new Assessment(risk, risk == RiskLevel.High, permanent);
    }

    /// <summary>
    /// A delete whose every target folder is the Trash system folder removes
    /// items already sitting in Trash: permanent and unrecoverable.
    /// Treated as High and Permanent regardless of count.
    /// </summary>
    private static bool DeletesFromTrash(StepTarget target, DomainIndex index, out bool permanent)
    {
        // Assigned up front because an out parameter must be set on every return path.
        permanent = false;

        // Without explicit folder ids the query can't be tied to Trash, so it is neither High via
        // this path nor permanent.
        if (target is not StepTarget.Mails { Query.FolderIds.Count: > 0 } mails)
            return false;

        // Recomputed on every call from the index; any Deleted special folder in any account
        // counts as Trash.
        var trashFolderIds = index.Containers
            .Where(c => c.Kind == ItemKind.Folder && c.Special == SpecialFolderType.Deleted)
            .Select(c => c.Id)
            .ToHashSet();

        // An empty Trash id set leaves this false; a query mixing Trash with any other folder is
        // not permanent.
        permanent = mails.Query.FolderIds.All(trashFolderIds.Contains);
        return permanent;
    }
}
