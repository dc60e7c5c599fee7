using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Plan;
using static Seldevex.Agent.Runtime.Plan.StepArgs;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Requests;
using Seldevex.Core.Requests.Tasks;

namespace Seldevex.Core.Services.Assistant
{
    public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
    {
        // ------------------------------------------------------------------ tasks

        private async Task<StepOutcome> RunTaskStepAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
        {
            var targets = await ResolveTasksAsync(step, run, ct).ConfigureAwait(false);
            if (targets.Count == 0)
                return NothingMatched(step, Translator.VoiceIssue_NoTasks);

            var scoped = FilterTasksForAction(step.Action, targets, out var actionIssue);
            if (scoped.Count == 0)
                return Failed(step, actionIssue ?? Translator.VoiceResult_NoTasksLeft);

            var change = step.Args as TaskChangeArgs;
            switch (step.Action)
            {
                case AgentAction.FindTasks:
                    {
                        // At most five titles are read out. With eight matches, five are listed
                        // and the remaining three are reported through the "and more" text.
                        var preview = string.Join(", ", scoped.Take(5).Select(target => TaskTitle(target.Task)));
                        if (scoped.Count > 5)
                            preview += string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_AndMore, scoped.Count - 5);
                        return Done(step, Refs(scoped),
                            string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_TasksFound, TasksText(scoped.Count), preview));
                    }

                case AgentAction.CompleteTask:
                case AgentAction.ReopenTask:
                    {
                        var completing = step.Action == AgentAction.CompleteTask;
                        // Only tasks whose state actually changes are queued, so completing an
                        // already completed task sends no request. The spoken result still names
                        // every scoped task, so the reply does not depend on how many were already
                        // in that state.
                        var moving = scoped.Where(target => target.Task.IsCompleted != completing).ToList();
                        await QueueTaskUpdatesAsync(moving, task =>
                        {
                            task.IsCompleted = completing;
                            // The completion time is set in UTC when completing and cleared when
                            // reopening, so a reopened task never keeps a stale completion time.
                            task.CompletedAtUtc = completing ? DateTime.UtcNow : null;
                        }).ConfigureAwait(false);
                        return Done(step, Refs(scoped),
                            string.Format(CultureInfo.CurrentCulture,
                                completing ? Translator.VoiceResult_TaskCompleted : Translator.VoiceResult_TaskReopened,
                                TaskName(scoped)));
                    }

                case AgentAction.UpdateTask:
                    return await UpdateTasksAsync(step, change, scoped).ConfigureAwait(false);

                case AgentAction.AddTaskStep:
                    {
                        var text = change?.Step?.Trim();
                        // Whitespace-only step text is treated as missing, and no request is
                        // queued.
                        if (string.IsNullOrWhiteSpace(text))
                            return Failed(step, Translator.VoiceIssue_Missing_Change);
                        var requests = scoped.Select<TaskTarget, IRequestBase>(target =>
                            new TaskStepActionRequest(target.Task, new AccountTaskStep
                            {
                                Title = text,
                                Order = target.Task.Steps?.Count ?? 0
                            }, TaskSynchronizerOperation.CreateStep)
                            { Trace = new RequestTrace(TraceSource, Guid.NewGuid()) }).ToList();
                        await QueueTaskRequestsAsync(requests).ConfigureAwait(false);
                        return Done(step, Refs(scoped),
                            string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_StepAdded, Plain(text), TaskName(scoped)));
                    }

                case AgentAction.DeleteTask:
                    {
                        var requests = scoped.Select<TaskTarget, IRequestBase>(target =>
                            new TaskActionRequest(target.Task.MailAccountId, TaskSynchronizerOperation.DeleteTask, newTask: target.Task, oldTask: target.Task)
                            { Trace = new RequestTrace(TraceSource, Guid.NewGuid()) }).ToList();
                        await QueueTaskRequestsAsync(requests).ConfigureAwait(false);
                        return Done(step, Refs(scoped), string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_Deleted, TaskName(scoped)));
                    }

                default:
                    return Failed(step, Translator.VoiceIssue_Missing_Change);
            }
        }

        private async Task<StepOutcome> UpdateTasksAsync(ResolvedStep step, TaskChangeArgs change,
            IReadOnlyList<TaskTarget> targets)
        {
            // At least one field must be given, otherwise the step fails before any list lookup.
            // ClearDue only counts when true, and Notes counts even as an empty string, which lets
            // notes be cleared.
            var hasContent = !string.IsNullOrWhiteSpace(change?.NewTitle) || change?.Notes != null
                             || change?.NewDue != null || change?.ClearDue == true
                             || change?.SetImportant != null || change?.SetMyDay != null
                             || change?.ToListId != null;
            if (!hasContent)
                return Failed(step, Translator.VoiceIssue_Missing_Change);

            AccountTaskList destination = null;
            if (change.ToListId is Guid listId)
            {
                // A named destination that is missing or read-only fails the step at once, before
                // any target is touched.
                destination = await taskService.GetTaskListAsync(listId).ConfigureAwait(false);
                if (destination == null || destination.IsReadOnly)
                    return Failed(step, string.Format(CultureInfo.CurrentCulture,
                        Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_TaskList));
            }

            // A task can only move to a list of the same account and source kind. Targets from
            // other accounts or kinds are dropped here rather than failing the whole step, so a
            // mixed selection updates only the matching part.
            var moving = destination == null
                ? targets
                : targets.Where(target => target.Task.MailAccountId == destination.MailAccountId
                                          && target.Task.SourceKind == destination.SourceKind).ToList();
            if (moving.Count == 0)
                return Failed(step, string.Format(CultureInfo.CurrentCulture,
                    Translator.VoiceIssue_NoTaskList, Plain(destination?.Title ?? string.Empty)));

            await QueueTaskUpdatesAsync(moving, task =>
            {
                if (!string.IsNullOrWhiteSpace(change.NewTitle)) task.Title = change.NewTitle.Trim();
                if (change.Notes != null) task.Notes = change.Notes;
                // NewDue wins over ClearDue when both are set. Only the date part is kept, so a
                // due of 14:30 on some day is stored as midnight of that day.
                if (change.NewDue is DateTime due) task.DueDate = due.Date;
                else if (change.ClearDue) task.DueDate = null;
                if (change.SetImportant is bool important) task.IsImportant = important;
                // SetMyDay true stamps today's UTC date and false clears it. Null leaves My Day as
                // it was.
                if (change.SetMyDay is bool myDay) task.MyDayDateUtc = myDay ? DateTime.UtcNow.Date : null;
                if (destination != null) task.TaskListId = destination.Id;
            }).ConfigureAwait(false);

            // The due-date wording is used only for a single task with a new due date. Several
            // tasks, or other edits, get the generic updated wording.
            return Done(step, Refs(moving),
                change.NewDue is DateTime && moving.Count == 1
                    ? string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_TaskDue,
                        TaskName(moving), change.NewDue.Value.ToString("D", CultureInfo.CurrentCulture))
                    : string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_EventUpdated, TaskName(moving)));
        }

        private Task QueueTaskUpdatesAsync(IEnumerable<TaskTarget> targets, Action<AccountTask> change)
        {
            var requests = new List<IRequestBase>();
            foreach (var target in targets)
            {
                // Two separate clones are taken so the request carries the state before and after
                // the edit, and the cached target is never mutated by the change delegate. If the
                // delegate ran on one shared copy, oldTask would match newTask.
                var oldTask = RequestEntityCloner.Task(target.Task);
                var newTask = RequestEntityCloner.Task(target.Task);
                change(newTask);
                requests.Add(new TaskActionRequest(newTask.MailAccountId, TaskSynchronizerOperation.UpdateTask, newTask: newTask, oldTask: oldTask)
                { Trace = new RequestTrace(TraceSource, Guid.NewGuid()) });
            }
            return QueueTaskRequestsAsync(requests);
        }

        private async Task QueueTaskRequestsAsync(IReadOnlyList<IRequestBase> requests)
        {
            // Requests are grouped by MailAccountId because the delegator takes one account per
            // call. Three tasks from two accounts give two ExecuteAsync calls, awaited one after
            // the other.
            foreach (var group in requests.OfType<TaskActionRequest>()
                                          .GroupBy(request => request.MailAccountId))
            {
                await requestDelegator.ExecuteAsync(
                    group.Key,
                    group.Cast<IRequestBase>().ToArray()).ConfigureAwait(false);
            }
        }
        private async Task<StepOutcome> CreateTaskAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
        {
            var details = step.Args as TaskArgs;
            if (details == null)
                return Failed(step, Translator.VoiceIssue_MissingDetails);
            if (string.IsNullOrWhiteSpace(details.Title))
                return Failed(step, string.Format(CultureInfo.CurrentCulture,
                    Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Title));

            // A null result from the service is treated as an empty set of lists.
            var writableLists = (await taskService.GetTaskListsAsync().ConfigureAwait(false) ?? new List<AccountTaskList>())
                                .Where(list => !list.IsReadOnly).ToList();
            // The list choice falls back in order: explicit id, last used list, default list, then
            // any writable list. An id that points to a read-only or unknown list silently falls
            // through to the fallbacks.
            var chosen = details.ListId is Guid listId ? writableLists.FirstOrDefault(list => list.Id == listId) : null;
            chosen ??= writableLists.FirstOrDefault(list => list.Id == preferencesService.LastUsedTaskListId)
                       ?? writableLists.FirstOrDefault(list => list.IsDefault)
                       ?? writableLists.FirstOrDefault();
            // Reaching here means no writable list exists in any account.
            if (chosen == null)
                return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_NoTaskList,
                    Translator.VoiceBubble_AllAccounts));

            var task = new AccountTask
            {
                Id = Guid.NewGuid(),
                MailAccountId = chosen.MailAccountId,
                TaskListId = chosen.Id,
                SourceKind = chosen.SourceKind,
                Title = details.Title.Trim(),
                Notes = details.Notes ?? string.Empty,
                DueDate = details.Due?.Date,
                IsImportant = details.Important,
                MyDayDateUtc = details.MyDay ? DateTime.UtcNow.Date : null
            };
            var request = new TaskActionRequest(chosen.MailAccountId, TaskSynchronizerOperation.CreateTask, newTask: task)
            { Trace = new RequestTrace(TraceSource, Guid.NewGuid()) };
            // The request is queued before the account lookup, so creation does not depend on that
            // lookup succeeding.
            await requestDelegator.ExecuteAsync(chosen.MailAccountId, new IRequestBase[] { request }).ConfigureAwait(false);
            var account = await AccountAsync(run, chosen.MailAccountId).ConfigureAwait(false);
            // The created task is stored under this step's number so later steps can refer to it.
            // If the account cannot be resolved, an empty list is stored instead of a target
            // without an account.
            run.Tasks[step.N] = account == null ? new() : new() { new TaskTarget(task, chosen, account) };
            return Done(step, [new ItemRef(ItemKind.Task, task.MailAccountId, task.Id.ToString())],
                string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_TaskCreated, Plain(task.Title)));
                }
    }
}
