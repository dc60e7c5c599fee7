using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain;

namespace Seldevex.Core.Services.Assistant;

/// <summary>
/// The task and settings side of the voice assistant: the folders a mail rule moves to, the
/// app's own switches, opening views, and finding the tasks a step stands for.
/// </summary>
public sealed partial class AgentPlanExecutor
{
    /// <summary>
    /// Returns the remote id of the folder a rule moves mail to. Missing is true when the action
    /// names a folder that cannot be found or has no remote id; an action that moves nothing gives
    /// (null, false).
    /// </summary>
    private async Task<(string? Folder, bool Missing)> RuleTargetAsync(Guid accountId, MailRuleAction action)
    {
        if (action.Type == MailFilterActionType.MoveToFolder)
        {
            var folder = action.TargetFolderId == null
                ? null
                : await folderService.GetFolderAsync(action.TargetFolderId.Value).ConfigureAwait(false);

            // A folder without a remote id cannot be moved to on the server, so it counts as
            // missing.
            return string.IsNullOrWhiteSpace(folder?.RemoteFolderId) ? (null, true) : (folder.RemoteFolderId, false);
        }

        SpecialFolderType? special = action.Type switch
        {
            MailFilterActionType.Archive => SpecialFolderType.Archive,
            MailFilterActionType.Delete => SpecialFolderType.Deleted,
            MailFilterActionType.AlwaysMoveToInbox => SpecialFolderType.Inbox,
            MailFilterActionType.AlwaysMoveToJunk => SpecialFolderType.Junk,
            _ => null
        };

        // The rule action does not move mail, so there is no target and nothing is missing.
        if (special is null)
        {
            return (null, false);
        }

        var target = await folderService.GetSpecialFolderByAccountIdAsync(accountId, special.Value).ConfigureAwait(false);

        return string.IsNullOrWhiteSpace(target?.RemoteFolderId) ? (null, true) : (target.RemoteFolderId, false);
    }

    private Task<StepOutcome> ChangeSettingAsync(ResolvedStep step)
    {
        if (step.Args is not StepArgs.SettingArgs args)
        {
            return Task.FromResult(Failed(step, Translator.VoiceIssue_NotUnderstood));
        }

        switch (args.Setting)
        {
            case AgentSetting.NewMailNotifications:
                preferencesService.AreNewMailNotificationsEnabled = args.Enabled;
                break;
            case AgentSetting.QuietHours:
                preferencesService.AreQuietHoursEnabled = args.Enabled;
                break;
            case AgentSetting.VoiceAutoConfirm:
                preferencesService.IsVoiceAutoConfirmEnabled = args.Enabled;
                break;
            case AgentSetting.CalendarReminders:
                preferencesService.AreCalendarRemindersEnabled = args.Enabled;
                break;
            case AgentSetting.TaskReminders:
                preferencesService.AreTaskRemindersEnabled = args.Enabled;
                break;
            default:
                return Task.FromResult(Failed(step, Translator.VoiceIssue_NotUnderstood));
        }

        var done = args.Enabled ? Translator.AssistantResult_SettingOn : Translator.AssistantResult_SettingOff;

        return Task.FromResult(Done(step, [], string.Format(CultureInfo.CurrentCulture, done, SettingName(args.Setting))));
    }

    /// <summary>
    /// Any setting not named here falls through to the task reminders name; ChangeSettingAsync
    /// rejects unknown settings before it gets here.
    /// </summary>
    private static string SettingName(AgentSetting setting) => setting switch
    {
        AgentSetting.NewMailNotifications => Translator.AssistantSetting_NewMailNotifications,
        AgentSetting.QuietHours => Translator.AssistantSetting_QuietHours,
        AgentSetting.VoiceAutoConfirm => Translator.AssistantSetting_VoiceAutoConfirm,
        AgentSetting.CalendarReminders => Translator.AssistantSetting_CalendarReminders,
        _ => Translator.AssistantSetting_TaskReminders
    };

    private async Task<StepOutcome> OpenViewAsync(ResolvedStep step)
    {
        if (step.Args is not StepArgs.ViewArgs args)
        {
            return Failed(step, Translator.VoiceIssue_NotUnderstood);
        }

        var host = Host;

        // Without a host there is no way to open a view, so the step fails.
        if (host == null)
        {
            return Failed(step, Translator.VoiceIssue_NotUnderstood);
        }

        await host.OpenViewAsync(args.View, args.AccountId).ConfigureAwait(false);

        return Done(step, [], Translator.AssistantResult_ViewOpened);
    }

    /// <summary>The tasks a step stands for, as the earlier steps left them.</summary>
    private async Task<List<TaskTarget>> ResolveTasksAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
    {
        // A step resolves its tasks once per run, so steps that come later and link to it see the
        // same tasks even when the stored tasks have changed in between.
        if (run.Tasks.TryGetValue(step.N, out var done))
        {
            return done;
        }

        var targets = step.Target switch
        {
            StepTarget.Tasks query => await FindTasksAsync(query.AccountId, query.Query, step.Action, run, ct).ConfigureAwait(false),
            StepTarget.TaskItems set => await LoadTasksAsync(set.Items, run, ct).ConfigureAwait(false),
            StepTarget.FromStep link when link.Part == "items" => run.Tasks.TryGetValue(link.N, out var earlier)
                ? earlier.ToList()
                : await LoadTasksAsync(TouchedOf(run, link.N, ItemKind.Task), run, ct).ConfigureAwait(false),
            _ => new List<TaskTarget>()
        };

        // The list is stored even when it is empty, so a step that matched nothing is not looked
        // up again.
        run.Tasks[step.N] = targets;

        return targets;
    }

    private async Task<List<TaskTarget>> LoadTasksAsync(IEnumerable<ItemRef> items, PlanRun run, CancellationToken ct)
    {
        // The lists are read once for all items and not once for each task.
        var lists = await taskService.GetTaskListsAsync().ConfigureAwait(false) ?? new List<AccountTaskList>();
        var targets = new List<TaskTarget>();

        foreach (var item in items.Where(item => item.Kind == ItemKind.Task))
        {
            ct.ThrowIfCancellationRequested();

            // Ids that are not GUIDs are skipped and do not fail the step.
            if (!Guid.TryParse(item.Id, out var taskId))
            {
                continue;
            }

            try
            {
                var task = await taskService.GetTaskAsync(taskId).ConfigureAwait(false);
                var account = task == null ? null : await AccountAsync(run, task.MailAccountId).ConfigureAwait(false);

                // A task whose account cannot be found is left out, because every target needs its
                // account.
                if (account is null)
                {
                    continue;
                }

                targets.Add(new TaskTarget(task!, lists.FirstOrDefault(list => list.Id == task!.TaskListId), account));
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Debug(ex, "Could not load a task of an assistant step.");
            }
        }

        // The same task named twice is kept once.
        return targets.DistinctBy(target => target.Task.Id).ToList();
    }

    private async Task<List<TaskTarget>> FindTasksAsync(
        Guid? accountId,
        TaskQuery query,
        AgentAction action,
        PlanRun run,
        CancellationToken ct)
    {
        var accounts = (await AccountsAsync(run).ConfigureAwait(false));

        // With an account given, only that account's tasks and lists are searched.
        if (accountId is { } one)
        {
            accounts = accounts.Where(account => account.Id == one).ToList();
        }

        var lists = (await taskService.GetTaskListsAsync().ConfigureAwait(false)
            ?? new List<AccountTaskList>())
            .Where(list => accounts.Exists(account => account.Id == list.MailAccountId))
            .ToList();

        // An empty list filter means every list.
        var listIds = query.ListIds.Count > 0 ? query.ListIds.ToHashSet() : null;
        var tasks = new List<AccountTask>();

        foreach (var account in accounts)
        {
            ct.ThrowIfCancellationRequested();

            tasks.AddRange(
                await taskService.GetTasksAsync(account.Id).ConfigureAwait(false) ?? new List<AccountTask>());
        }

        var today = DateTime.Today;
        // My Day is compared with the UTC date, because MyDayDateUtc is kept in UTC, while due
        // dates and overdue are compared with the local date.
        var utcToday = DateTime.UtcNow.Date;

        // Tasks are deduplicated by id, in case the same task came back for more than one account.
        IEnumerable<AccountTask> found = tasks.DistinctBy(task => task.Id);

        if (listIds != null)
        {
            found = found.Where(task => listIds.Contains(task.TaskListId));
        }

        if (!string.IsNullOrWhiteSpace(query.TitleWords))
        {
            var title = query.TitleWords.Trim();

            // A task matches when either title contains the other or when the words match, so a
            // spoken title can be shorter or longer than the stored one.
            found = found.Where(task => Fits(task.Title, title) || Fits(title, task.Title) || FitsWords(title, task.Title));
        }

        if (query.DueFrom is { } from)
        {
            found = found.Where(task => task.DueDate is { } due && due.Date >= from.Date);
        }

        if (query.DueTo is { } until)
        {
            found = found.Where(task => task.DueDate is { } due && due.Date <= until.Date);
        }

        if (query.Overdue)
        {
            // Overdue means due before today and still open; a task due today is not overdue.
            found = found.Where(task => task.DueDate is { } due && due.Date < today && !task.IsCompleted);
        }

        if (query.Important)
        {
            found = found.Where(task => task.IsImportant);
        }

        if (query.MyDay)
        {
            found = found.Where(task => task.MyDayDateUtc is { } day && day.Date == utcToday);
        }

        // Reopening only needs completed tasks and completing only needs open ones, whatever
        // IncludeCompleted says.
        found = action switch
        {
            AgentAction.ReopenTask => found.Where(task => task.IsCompleted),
            AgentAction.CompleteTask => found.Where(task => !task.IsCompleted),
            _ => query.IncludeCompleted ? found : found.Where(task => !task.IsCompleted)
        };

        // Open tasks come first, then by due date with undated tasks last (a null due date sorts
        // as DateTime.MaxValue), then by title ignoring case, so a limit keeps the most pressing
        // ones.
        var limited = found
            .OrderBy(task => task.IsCompleted)
            .ThenBy(task => task.DueDate ?? DateTime.MaxValue)
            .ThenBy(task => task.Title, StringComparer.CurrentCultureIgnoreCase);

        // A limit of zero or less means no limit.
        var ordered = query.Limit > 0 ? limited.Take(query.Limit).ToList() : limited.ToList();

        return ordered.Select(task => new TaskTarget(
            task,
            lists.FirstOrDefault(list => list.Id == task.TaskListId),
            accounts.First(account => account.Id == task.MailAccountId))).ToList();
    }

    /// <summary>Only the tasks that can be changed; when none can, the first read-only one is named.</summary>
    private static List<TaskTarget> FilterTasksForAction(
        AgentAction action,
        IReadOnlyList<TaskTarget> targets,
        out string? issue)
    {
        issue = null;

        if (action == AgentAction.FindTasks)
        {
            // Showing is enough; a list that cannot be changed is still shown.
            return targets.ToList();
        }

        // A task is changeable only when neither it nor its list is read-only; a task with no
        // known list counts as changeable.
        var changeable = targets.Where(target => !target.Task.IsReadOnly && target.List?.IsReadOnly != true).ToList();

        // The issue is set only when every target was read-only; when there were no targets at
        // all, it stays null.
        if (changeable.Count == 0 && targets.Count > 0)
        {
            issue = string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_ReadOnlyTask, TaskTitle(targets[0].Task));
        }

        return changeable;
    }

    private static ItemRef Ref(TaskTarget target) => new(ItemKind.Task, target.Task.MailAccountId, target.Task.Id.ToString());

    private static List<ItemRef> Refs(IEnumerable<TaskTarget> targets) => targets.Select(Ref).ToList();

    /// <summary>The task's title as plain text, or a stand-in when it has none.</summary>
    private static string TaskTitle(AccountTask task) =>
        string.IsNullOrWhiteSpace(task.Title) ? Translator.VoiceResult_NoSubject : Plain(task.Title);

    /// <summary>The one task by its title; the number of tasks otherwise.</summary>
    private static string TaskName(IReadOnlyList<TaskTarget> targets) =>
        targets.Count == 1 ? TaskTitle(targets[0].Task) : TasksText(targets.Count);
}
