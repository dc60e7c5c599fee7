using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Misc;
using Seldevex.Core.Requests;
using Seldevex.Core.Requests.Tasks;

namespace Seldevex.Core.Services.Assistant;

/// <summary>
/// Executes a resolved plan.
/// </summary>
public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
{
    private static readonly TimeSpan SlotStep = TimeSpan.FromMinutes(15);

    private static readonly TimeOnly DefaultDayStart = new(8, 0);
    private static readonly TimeOnly DefaultDayEnd = new(20, 0);

    // Folders a broad search skips.
    private static readonly HashSet<SpecialFolderType> ExcludedFromBroadSearch =
    [
        SpecialFolderType.Spam,
        SpecialFolderType.Deleted,
        SpecialFolderType.Junk,
        SpecialFolderType.Starred,
        SpecialFolderType.Important,
        SpecialFolderType.Scheduled,
        SpecialFolderType.Snoozed,
        SpecialFolderType.Chat,
        SpecialFolderType.Archive,
        SpecialFolderType.Flagged,
        SpecialFolderType.Personal,
        SpecialFolderType.Promotions,
        SpecialFolderType.Updates,
        SpecialFolderType.AllMail,
    ];

    /// <summary>Create, rename, or delete a task list.</summary>
    private async Task<StepOutcome> RunTaskListStepAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        // ---- create ----
        if (step.Action == AgentAction.CreateTaskList)
        {
            string? title = (step.Args as StepArgs.FolderArgs)?.Name?.Trim();
            if (string.IsNullOrWhiteSpace(title))
                return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Title));

            IReadOnlyList<MailAccount> accounts = await AccountsAsync(run).ConfigureAwait(false);
            // An explicit account wins; otherwise the account is inferred only when exactly one
            // exists, so with zero or several accounts the step fails rather than guessing.
            MailAccount? account = await AccountAsync(run, (step.Args as StepArgs.FolderArgs)?.AccountId).ConfigureAwait(false)
                ?? (accounts.Count == 1 ? accounts[0] : null);
            if (account == null)
                return Failed(step, Translator.VoiceIssue_AccountUnnamed);

            // A null result is treated as no lists, so the first list on an account gets sort
            // order 0 and an unconstrained colour.
            IReadOnlyList<AccountTaskList> existing = await ((ITaskQueryService)taskService).GetTaskListsAsync(account.Id).ConfigureAwait(false) ?? new List<AccountTaskList>();
            DateTime now = DateTime.UtcNow;
            AccountTaskList list = new()
            {
                Id = Guid.NewGuid(),
                MailAccountId = account.Id,
                SourceKind = ResolveTaskSource(account),
                Title = title,
                ColorHex = ColorPalette.GetDistinctColor(existing.Select(static a => a.ColorHex)),
                SortOrder = existing.Count(static h => h.GroupId is null),
                CreatedAtUtc = now,
                ModifiedAtUtc = now,
            };

            // The request carries the already-built list, so the returned reference uses the same
            // Guid generated here rather than one assigned by the provider.
            await requestDelegator.ExecuteAsync(account.Id, [new TaskActionRequest(account.Id, TaskSynchronizerOperation.CreateList, list)
            {
                Trace = new RequestTrace(TraceSource, Guid.NewGuid()),
            }]).ConfigureAwait(false);

            return Done(step, new[] { ItemRef.TaskList(account.Id, list.Id) }, string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_TaskListCreated, Plain(list.Title)));
        }

        // ---- rename or delete: resolution already settled the target ----
        if (step.Target is not StepTarget.TaskListTarget listTarget)
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_TaskList));

        AccountTaskList? existingList = await ((ITaskQueryService)taskService).GetTaskListAsync(listTarget.ListId).ConfigureAwait(false);
        if (existingList == null)
            return NothingMatched(step, Translator.VoiceIssue_NoTaskList);
        // The read-only check runs before the action switch, so it blocks both rename and delete.
        if (existingList.IsReadOnly)
            return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_ReadOnlyTaskList, Plain(existingList.Title ?? string.Empty)));

        switch (step.Action)
        {
            case AgentAction.RenameTaskList:
                // NewName is preferred, and Name is the fallback when the plan put the new title
                // there; both are trimmed so whitespace-only titles fail.
                string? title = ((step.Args as StepArgs.FolderArgs)?.NewName ?? (step.Args as StepArgs.FolderArgs)?.Name)?.Trim();
                if (string.IsNullOrWhiteSpace(title))
                    return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Title));

                // Two separate clones keep the pre-rename state intact as the original passed with
                // the request, while only the second copy takes the new title.
                AccountTaskList original = RequestEntityCloner.TaskList(existingList);
                AccountTaskList renamed = RequestEntityCloner.TaskList(existingList);
                renamed.Title = title;
                await requestDelegator.ExecuteAsync(existingList.MailAccountId, [new TaskActionRequest(existingList.MailAccountId, TaskSynchronizerOperation.UpdateList, renamed, null, null, original)
                {
                    Trace = new RequestTrace(TraceSource, Guid.NewGuid()),
                }]).ConfigureAwait(false);

                // The result message reads the old title from the stored list, which the rename
                // left untouched because only the clone changed.
                return Done(step, new[] { ItemRef.TaskList(existingList.MailAccountId, existingList.Id) }, string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Renamed, Plain(existingList.Title ?? string.Empty), Plain(title)));

            case AgentAction.DeleteTaskList:
                // The default list and shared collections cannot be deleted.
                if (existingList.IsOutlookDefaultList)
                    return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_DefaultTaskList, Plain(existingList.Title ?? string.Empty)));
                // Shared collections are blocked only for delete; renaming them is still allowed.
                if (existingList.IsSharedCalendarCollection)
                    return Failed(step, Translator.CalDavTasks_SharedCollectionDeleteBlocked);

                // The same list is passed as both the entity and the original, since a delete has
                // no changed state to compare.
                await requestDelegator.ExecuteAsync(existingList.MailAccountId, [new TaskActionRequest(existingList.MailAccountId, TaskSynchronizerOperation.DeleteList, existingList, null, null, existingList)
                {
                    Trace = new RequestTrace(TraceSource, Guid.NewGuid()),
                }]).ConfigureAwait(false);

                return Done(step, new[] { ItemRef.TaskList(existingList.MailAccountId, existingList.Id) }, string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Deleted, Plain(existingList.Title ?? string.Empty)));

            // Only rename and delete reach this switch; any other action with a task-list target
            // fails here.
            default:
                return Failed(step, Translator.VoiceIssue_Missing_Change);
        }
    }

    /// <summary>
    /// A list is placed with the provider only when the account uses native task integration with
    /// access granted and is Outlook or Google; every other case stores it locally.
    /// </summary>
    private static TaskSourceKind ResolveTaskSource(MailAccount account) => account.TaskIntegrationSource switch
    {
        AccountIntegrationSource.Native when account.IsTaskAccessGranted => account.ProviderType switch
        {
            MailProviderType.Outlook => TaskSourceKind.Outlook,
            MailProviderType.Gmail => TaskSourceKind.Google,
            _ => TaskSourceKind.Local,
        },
        _ => TaskSourceKind.Local,
    };

    /// <summary>
    /// Holds the state of a single plan execution, keyed by step index, so later steps can read
    /// what earlier steps found or produced.
    /// </summary>
    private sealed class PlanRun
    {
        public PlanRun(ResolvedPlan plan)
        {
            Plan = plan;
            Outcomes = new Dictionary<int, StepOutcome>();
            Mails = new Dictionary<int, List<MailCopy>>();
            Events = new Dictionary<int, List<EventTarget>>();
            Tasks = new Dictionary<int, List<TaskTarget>>();
            Contacts = new Dictionary<int, List<AccountContact>>();
            Attendees = new Dictionary<Guid, List<CalendarEventAttendee>>();
        }

        public ResolvedPlan Plan { get; }

        public Dictionary<int, StepOutcome> Outcomes { get; }

        public Dictionary<int, List<MailCopy>> Mails { get; }

        public Dictionary<int, List<EventTarget>> Events { get; }

        public Dictionary<int, List<TaskTarget>> Tasks { get; }

        public Dictionary<int, List<AccountContact>> Contacts { get; }

        /// <summary>
        /// Keyed by Guid rather than step index, unlike the other per-run caches.
        /// </summary>
        public Dictionary<Guid, List<CalendarEventAttendee>> Attendees { get; }

        /// <summary>
        /// Null until first loaded, which lets the account list be fetched lazily and reused for
        /// the rest of the run.
        /// </summary>
        public List<MailAccount>? Accounts { get; set; }

        public HashSet<string>? OwnAddresses { get; set; }
    }

    /// <summary>
    /// Pairs an event with its account, whether the user organises it, and its attendee count.
    /// </summary>
    private sealed record EventTarget(CalendarItem Event, MailAccount Account, bool IsOrganizer, int AttendeeCount);

    private sealed record TaskTarget(AccountTask Task, AccountTaskList List, MailAccount Account);
}
