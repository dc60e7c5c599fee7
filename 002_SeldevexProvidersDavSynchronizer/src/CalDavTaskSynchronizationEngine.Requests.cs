using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Tasks;
using Seldevex.Core.Requests;
using Seldevex.Core.Requests.Tasks;
using Seldevex.Core.Synchronizers;
using Seldevex.Core.Synchronizers.CalDav;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

public sealed partial class CalDavTaskSynchronizationEngine : ICalDavTaskSynchronizationEngine
{
    /// <summary>
    /// Shapes the CalDAV model for the task domain.
    /// </summary>
    private static AccountTask MapTask(AppliedResource resource, AccountTaskList list, Guid? existingId)
    {
        var todo = resource.Todo;
        return new AccountTask
        {
            Id = existingId ?? Guid.NewGuid(),
            MailAccountId = list.MailAccountId,
            TaskListId = list.Id,
            SourceKind = TaskSourceKind.CalDav,
            RemoteId = todo.Uid,
            RemoteVersion = resource.ETag,
            Title = TitleOf(todo),
            Notes = todo.Description ?? string.Empty,
            DueDate = todo.DueDate,
            IsCompleted = todo.IsCompleted,
            // A completed task's completion time is what the server stamped.
            CompletedAtUtc = todo.IsCompleted ? todo.CompletedUtc : null,
            IsImportant = todo.IsImportant,
            Priority = todo.PriorityLevel,
            ReminderAtUtc = todo.ReminderUtc,
            Categories = TaskFields.JoinCategories(todo.Categories),
            StartDate = todo.StartDate,
            Recurrence = todo.RecurrenceRule,
            CreatedAtUtc = todo.CreatedUtc ?? todo.DtStampUtc ?? default(DateTime),
            // A CalDAV task carries no in-task checklist.
            Steps = new List<AccountTaskStep>()
        };
    }

    /// <summary>
    /// Shapes a sub-task's AccountTaskStep metadata row from the CalDAV model.
    /// </summary>
    private static AccountTaskStep MapStep(AppliedResource resource, AccountTaskList list, Guid? existingId)
    {
        var todo = resource.Todo;
        return new AccountTaskStep
        {
            Id = existingId ?? Guid.NewGuid(),
            MailAccountId = list.MailAccountId,
            SourceKind = TaskSourceKind.CalDav,
            RemoteId = todo.Uid,
            RemoteVersion = resource.ETag,
            Title = TitleOf(todo),
            IsCompleted = todo.IsCompleted,
            CreatedAtUtc = todo.CreatedUtc ?? todo.DtStampUtc ?? default(DateTime)
        };
    }

    /// <summary>
    /// A blank or whitespace summary gets the translated placeholder title.
    /// </summary>
    private static string TitleOf(CalDavTodo todo)
        => string.IsNullOrWhiteSpace(todo.Summary)
            ? Translator.CalDavTasks_UntitledTask
            : todo.Summary!;

    /// <summary>
    /// Copies the metadata a CalDAV task persists, including the extended
    /// fields, so a mutation's returned snapshot can carry the stored values
    /// instead of reading the database. Steps stays empty.
    /// </summary>
    private static AccountTask CloneStoredTask(AccountTask stored)
    {
        // MyDayDateUtc and the order fields are kept even though MapTask never sets them.
        var clone = new AccountTask
        {
            Id = stored.Id,
            MailAccountId = stored.MailAccountId,
            TaskListId = stored.TaskListId,
            SourceKind = stored.SourceKind,
            RemoteId = stored.RemoteId,
            RemoteVersion = stored.RemoteVersion,
            Title = stored.Title,
            Notes = stored.Notes,
            DueDate = stored.DueDate,
            IsCompleted = stored.IsCompleted,
            IsImportant = stored.IsImportant,
            MyDayDateUtc = stored.MyDayDateUtc,
            CompletedAtUtc = stored.CompletedAtUtc,
            RemoteOrder = stored.RemoteOrder,
            ManualOrder = stored.ManualOrder,
            CreatedAtUtc = stored.CreatedAtUtc,
            Steps = [],
        };
        TaskFields.CopyExtendedFields(stored, clone);
        return clone;
    }

    private static AccountTaskStep CloneStoredStep(AccountTaskStep stored)
        => new()
        {
            Id = stored.Id,
            TaskId = stored.TaskId,
            MailAccountId = stored.MailAccountId,
            SourceKind = stored.SourceKind,
            RemoteId = stored.RemoteId,
            RemoteVersion = stored.RemoteVersion,
            Title = stored.Title,
            IsCompleted = stored.IsCompleted,
            Order = stored.Order,
            CreatedAtUtc = stored.CreatedAtUtc
        };

    public async Task ExecuteRequestsAsync(
        MailAccount account,
        IReadOnlyList<ITaskActionRequest> requests,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(account);
        if (requests == null || requests.Count == 0)
            return;

        CalDavConnectionSettings? settings = null;

        foreach (var actionRequest in requests)
        {
            // Cancellation is checked between requests, so a request already under way finishes
            // its server write and local completion.
            cancellationToken.ThrowIfCancellationRequested();

            // A request of any other type stops the whole batch; requests before it have already
            // been applied.
            if (actionRequest is not TaskActionRequest request)
                throw new NotSupportedException(
                    $"CalDAV task request {actionRequest?.GetType().Name} is not supported.");

            // List groups and list placement have no server-side effect; they
            // are completed locally without a CalDAV connection.
            if (request.Operation is TaskSynchronizerOperation.CreateListGroup
                or TaskSynchronizerOperation.UpdateListGroup
                or TaskSynchronizerOperation.DeleteListGroup)
            {
                await CompleteGroupAsync(request).ConfigureAwait(false);
                continue;
            }
            if (request.Operation == TaskSynchronizerOperation.MoveTaskList)
            {
                await CompletePlacementAsync(request).ConfigureAwait(false);
                continue;
            }

            // Local lists are pure Seldevex state, but a mutation can still cross
            // the local/CalDAV boundary. Decide per request: only mutations
            // that stay entirely local run without a CalDAV connection, so a
            // settings resolution failure cannot block a user's local work.
            if (await IsLocalRequestAsync(request).ConfigureAwait(false))
            {
                // Each local request goes through on its own, keeping the per-request routing in
                // order with the CalDAV requests around it.
                await new LocalTaskSynchronizer(_taskService)
                    .ExecuteRequestsAsync([request], cancellationToken).ConfigureAwait(false);
                continue;
            }
            // Checked after the local routing so an unavailable task source still lets local-only
            // work complete.
            if (!IsTaskSourceAvailable(account))
                throw new InvalidOperationException(Translator.Synchronizer_TasksUnavailable);
            // Settings are resolved once, on the first request that needs the server, and reused
            // for the rest of the batch; a run of only local requests never resolves them.
            settings ??= await CalDavConnection.CreateRequiredSettingsAsync(
                    account, _autoDiscoveryService, _davEndpoints, cancellationToken,
                    _oauthAuthenticationProvider)
                .ConfigureAwait(false);

            var context = new RequestContext(account, settings, request);
            switch (request.Operation)
            {
                case TaskSynchronizerOperation.CreateList:
                    await CreateListAsync(context, cancellationToken).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.UpdateList:
                    await UpdateListAsync(context, cancellationToken).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.DeleteList:
                    await DeleteListAsync(context, cancellationToken).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.CreateTask:
                    await CreateTaskAsync(context, cancellationToken).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.UpdateTask:
                    await UpdateTaskAsync(context, cancellationToken).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.DeleteTask:
                    await DeleteTaskAsync(context, cancellationToken).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.CreateStep:
                case TaskSynchronizerOperation.UpdateStep:
                    await WriteStepAsync(context, cancellationToken).ConfigureAwait(false);
                    break;
                case TaskSynchronizerOperation.DeleteStep:
                    await DeleteStepAsync(context, cancellationToken).ConfigureAwait(false);
                    break;
                default:
                    throw new NotSupportedException($"CalDAV task operation {request.Operation} is not supported.");
            }
        }
    }

    /// <summary>
    /// Whether a mutation belongs entirely to the local task source and needs no
    /// CalDAV connection. A list operation follows the target list's source;
    /// a task operation is local when the task's new list is local AND the list
    /// it leaves is local too, so a move across the boundary takes the CalDAV path.
    /// </summary>
    private async Task<bool> IsLocalRequestAsync(TaskActionRequest request)
    {
        switch (request.Operation)
        {
            case TaskSynchronizerOperation.CreateList:
            case TaskSynchronizerOperation.UpdateList:
            case TaskSynchronizerOperation.DeleteList:
                var list = request.List ?? request.OriginalList;
                // The stored list's kind wins over the request snapshot's; the snapshot's kind is
                // used only when the list is no longer stored. A request with neither snapshot is
                // treated as remote.
                return list != null
                    && ((await _taskService.GetTaskListAsync(list.Id).ConfigureAwait(false))?.SourceKind
                        ?? list.SourceKind) == TaskSourceKind.Local;

            case TaskSynchronizerOperation.CreateTask:
            case TaskSynchronizerOperation.UpdateTask:
            case TaskSynchronizerOperation.DeleteTask:
                var task = request.Task ?? request.OriginalTask;
                // With no snapshot at all the request is not local, so it reaches the CalDAV
                // handlers, which reject it.
                if (task == null)
                    return false;
                var targetKind = await GetListKindAsync(task.TaskListId, task.SourceKind).ConfigureAwait(false);
                // A move is detected only when the original snapshot names a real, different list;
                // otherwise the source kind equals the target kind and only the target decides.
                var sourceKind = request.OriginalTask is { } original && original.TaskListId != Guid.Empty
                                 && original.TaskListId != task.TaskListId
                    ? await GetListKindAsync(original.TaskListId, original.SourceKind).ConfigureAwait(false)
                    : targetKind;
                // Both ends must be local: a task moving from a CalDAV list into a local one still
                // has remote resources to remove, so it takes the CalDAV path.
                return targetKind == TaskSourceKind.Local && sourceKind == TaskSourceKind.Local;

            // A step follows its parent task's list.
            case TaskSynchronizerOperation.CreateStep:
            case TaskSynchronizerOperation.UpdateStep:
            case TaskSynchronizerOperation.DeleteStep:
                var step = request.Step ?? request.OriginalStep;
                if (step == null)
                    return false;
                var parent = await _taskService.GetTaskAsync(step.TaskId).ConfigureAwait(false);
                // When the parent task is gone, the step's own recorded source kind decides.
                return (parent == null
                        ? step.SourceKind
                        : await GetListKindAsync(parent.TaskListId, parent.SourceKind).ConfigureAwait(false))
                    == TaskSourceKind.Local;

            default:
                return false;
        }
    }

    private async Task<TaskSourceKind> GetListKindAsync(Guid listId, TaskSourceKind fallback)
        => (await _taskService.GetTaskListAsync(listId).ConfigureAwait(false))?.SourceKind ?? fallback;

    private async Task CreateListAsync(RequestContext context, CancellationToken cancellationToken)
    {
        var list = context.Request.List
            ?? throw new InvalidOperationException("The task-list mutation has no list snapshot.");
        var calendarHome = await ResolveCalendarHomeAsync(context.Account.Id, context.Settings, cancellationToken)
            .ConfigureAwait(false);
        string remoteId;
        using (await CalDavConnection.LockCalendarAsync(list.Id, cancellationToken).ConfigureAwait(false))
        {
            // The collection's href segment is a fresh random id, independent of the list's local
            // id, so two lists with the same title never collide.
            remoteId = await _client.CreateCalendarCollectionAsync(
                context.Settings,
                calendarHome,
                Guid.NewGuid().ToString("N"),
                list.Title ?? string.Empty,
                TaskComponents,
                cancellationToken).ConfigureAwait(false);
            // The color is set by a separate update once the collection exists;
            // failing to set it does not fail the create.
            if (!string.IsNullOrWhiteSpace(list.ColorHex))
            {
                try
                {
                    await _client.UpdateCalendarCollectionAsync(
                            context.Settings, remoteId, list.Title ?? string.Empty, list.ColorHex, cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Logger.Warning(ex, "Could not set the color of the new CalDAV task list {ListName}", list.Title);
                }
            }
        }

        // The stored copy is forced to a writable, non-default CalDAV list whatever the request
        // snapshot said.
        var stored = RequestEntityCloner.TaskList(list);
        stored.SourceKind = TaskSourceKind.CalDav;
        stored.RemoteId = remoteId;
        stored.IsDefault = false;
        stored.IsReadOnly = false;
        await _taskService.CompleteListMutationAsync(list.Id, stored).ConfigureAwait(false);
    }

    private async Task UpdateListAsync(RequestContext context, CancellationToken cancellationToken)
    {
        var list = context.Request.List
            ?? throw new InvalidOperationException("The task-list mutation has no list snapshot.");
        var stored = await _taskService.GetTaskListAsync(list.Id).ConfigureAwait(false);
        // The stored remote id wins over the snapshot's, since the snapshot may predate the create
        // that assigned it.
        var remoteId = !string.IsNullOrWhiteSpace(stored?.RemoteId) ? stored.RemoteId : list.RemoteId;
        if (string.IsNullOrWhiteSpace(remoteId))
            throw new InvalidOperationException($"Task list {list.Id} is unavailable for update.");

        using (await CalDavConnection.LockCalendarAsync(list.Id, cancellationToken).ConfigureAwait(false))
            await _client.UpdateCalendarCollectionAsync(
                    context.Settings, remoteId, list.Title ?? string.Empty, list.ColorHex, cancellationToken)
                .ConfigureAwait(false);
        var updated = RequestEntityCloner.TaskList(list);
        updated.SourceKind = TaskSourceKind.CalDav;
        updated.RemoteId = remoteId;
        // Server-owned values (version, read-only) come from the stored row, not the caller's
        // snapshot.
        updated.RemoteVersion = stored?.RemoteVersion ?? list.RemoteVersion;
        updated.IsDefault = false;
        updated.IsReadOnly = stored?.IsReadOnly ?? list.IsReadOnly;
        await _taskService.CompleteListMutationAsync(list.Id, updated).ConfigureAwait(false);
    }

    private async Task DeleteListAsync(RequestContext context, CancellationToken cancellationToken)
    {
        var list = context.Request.List ?? context.Request.OriginalList
            ?? throw new InvalidOperationException("The task-list mutation has no list snapshot.");
        var stored = await _taskService.GetTaskListAsync(list.Id).ConfigureAwait(false);
        var remoteId = !string.IsNullOrWhiteSpace(stored?.RemoteId) ? stored.RemoteId : list.RemoteId;
        // A list that never got a remote id skips the server entirely and is only removed locally.
        if (!string.IsNullOrWhiteSpace(remoteId))
        {
            // Shared collections are refused before any lock or server call.
            if (stored?.IsSharedCalendarCollection == true || list.IsSharedCalendarCollection)
                throw new InvalidOperationException(Translator.CalDavTasks_SharedCollectionDeleteBlocked);
            using (await CalDavConnection.LockCalendarAsync(list.Id, cancellationToken).ConfigureAwait(false))
            {
                // A collection that also holds events must not be deleted as a
                // task list.
                if (await CollectionMayHoldEventsAsync(context, remoteId, cancellationToken).ConfigureAwait(false))
                    throw new InvalidOperationException(Translator.CalDavTasks_SharedCollectionDeleteBlocked);
                await _client.DeleteCalendarCollectionAsync(context.Settings, remoteId, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        // The local record is removed only after the server delete succeeded; a throw above leaves
        // it in place.
        await _taskService.CompleteListMutationAsync(list.Id, list, isDeleted: true).ConfigureAwait(false);
        await _icsFileService.DeleteCalendarIcsForCalendarAsync(context.Account.Id, list.Id).ConfigureAwait(false);
    }

    /// <summary>
    /// Whether the collection's own refresh advertised the event component. A
    /// collection unknown to the refresh is allowed to delete.
    /// </summary>
    private async Task<bool> CollectionMayHoldEventsAsync(
        RequestContext context,
        string remoteId,
        CancellationToken cancellationToken)
    {
        var collections = await RefreshCollectionsAsync(context.Account.Id, context.Settings, cancellationToken)
            .ConfigureAwait(false);
        // Trailing slashes are ignored so "/cal/x" and "/cal/x/" match; the comparison is
        // otherwise case-sensitive.
        var current = collections.FirstOrDefault(item =>
            string.Equals(
                item.RemoteCalendarId?.TrimEnd('/'),
                remoteId.TrimEnd('/'),
                StringComparison.Ordinal));
        // A collection absent from the refresh reports false, so the delete goes ahead.
        return current?.SupportsEvents ?? false;
    }

    /// <summary>
    /// The principal's calendar-home-set: the cached home from the state store,
    /// else a fresh discovery.
    /// </summary>
    private async Task<string> ResolveCalendarHomeAsync(
        Guid accountId,
        CalDavConnectionSettings settings,
        CancellationToken cancellationToken)
    {
        var state = await _stateStore.GetAsync(accountId, cancellationToken).ConfigureAwait(false);
        // Blank hrefs in the cached state are skipped; only when none remain is discovery run.
        var home = state.CalendarHomeHrefs.FirstOrDefault(href => !string.IsNullOrWhiteSpace(href));
        if (home != null)
            return home;
        var metadata = await DiscoverAsync(accountId, settings, cancellationToken).ConfigureAwait(false);
        // Discovery that yields no usable home is treated as an invalid server response.
        return metadata.CalendarHomeHrefs?.FirstOrDefault(href => !string.IsNullOrWhiteSpace(href))
               ?? throw new InvalidOperationException(Translator.DavError_InvalidResponse);
    }

    private async Task CompleteGroupAsync(TaskActionRequest request)
    {
        var group = request.Group ?? request.OriginalGroup
            ?? throw new InvalidOperationException("The task-group mutation has no group snapshot.");
        // Group requests here are only create, update or delete, so anything but delete completes
        // as a live group.
        var isDeleted = request.Operation == TaskSynchronizerOperation.DeleteListGroup;
        await _taskService.CompleteTaskListGroupMutationAsync(group.Id, group, isDeleted).ConfigureAwait(false);
    }

    private async Task CompletePlacementAsync(TaskActionRequest request)
    {
        // A placement request without a list snapshot falls back to the stored list; an absent
        // list id looks up Guid.Empty.
        var list = request.List
                   ?? await _taskService.GetTaskListAsync(request.TaskListId ?? Guid.Empty).ConfigureAwait(false)
                   ?? throw new InvalidOperationException("The task-list placement mutation has no list snapshot.");
        await _taskService.CompleteTaskListPlacementMutationAsync(list.Id, list).ConfigureAwait(false);
    }

    private async Task CreateTaskAsync(RequestContext context, CancellationToken cancellationToken)
    {
        var task = context.Request.Task
            ?? throw new InvalidOperationException("The task mutation has no task snapshot.");
        var stored = await _taskService.GetTaskAsync(task.Id).ConfigureAwait(false);
        // Identity fields from the stored row are applied to the snapshot before the uid is
        // chosen, so a retried create reuses the remote id already assigned.
        ApplyStoredTaskIdentity(task, stored);
        var list = await RequireRemoteListAsync(task.TaskListId, context.Request.Operation).ConfigureAwait(false);
        // A new task's UID is its local id in "N" form, e.g. 32 hex digits without dashes; an
        // existing remote id is kept.
        var uid = string.IsNullOrWhiteSpace(task.RemoteId) ? task.Id.ToString("N") : task.RemoteId!;

        WrittenResource written;
        using (await CalDavConnection.LockCalendarAsync(list.Id, cancellationToken).ConfigureAwait(false))
        {
            written = await WriteTodoAsync(
                    context.Settings, list,
                    ToContent(task, uid, CalDavTodoFields.All),
                    null, null, cancellationToken)
                .ConfigureAwait(false);
            // The shadow is saved inside the list lock so it matches the resource just written.
            await SaveShadowAsync(context.Account.Id, list.Id, task.Id, uid, written).ConfigureAwait(false);
        }
        // Only steps already backed by remote resources are carried over from the stored task.
        var remoteTask = BuildRemoteTask(task, list, uid, written.ETag, RemoteBackedSteps(stored));
        await _taskService.CompleteTaskMutationAsync(
            task.Id, remoteTask, isDeleted: false, originalTask: task,
            operation: TaskSynchronizerOperation.CreateTask).ConfigureAwait(false);
    }

    private async Task UpdateTaskAsync(RequestContext context, CancellationToken cancellationToken)
    {
        var task = context.Request.Task
            ?? throw new InvalidOperationException("The task mutation has no task snapshot.");
        var stored = await _taskService.GetTaskAsync(task.Id).ConfigureAwait(false);
        ApplyStoredTaskIdentity(task, stored);
        var target = await _taskService.GetTaskListAsync(task.TaskListId).ConfigureAwait(false)
            ?? throw new InvalidOperationException(
                $"Task list {task.TaskListId} is unavailable for {context.Request.Operation}.");
        var original = context.Request.OriginalTask;
        // An original snapshot with an empty list id counts as no move.
        var sourceListId = original != null && original.TaskListId != Guid.Empty
            ? original.TaskListId
            : task.TaskListId;
        var source = sourceListId == target.Id
            ? target
            : await _taskService.GetTaskListAsync(sourceListId).ConfigureAwait(false);
        // Computed before the local branch, which uses it to decide whether server resources must
        // be removed.
        var sourceIsRemote = IsRemoteList(source);
        var uid = string.IsNullOrWhiteSpace(task.RemoteId) ? task.Id.ToString("N") : task.RemoteId!;

        // Moving into a local list: the task's resources are removed from the
        // remote source list.
        if (target.SourceKind == TaskSourceKind.Local)
        {
            // A source that is missing or local has nothing on the server, so the move to a local
            // list is purely local.
            if (source != null && sourceIsRemote)
            {
                using (await CalDavConnection.LockCalendarAsync(source.Id, cancellationToken).ConfigureAwait(false))
                    await RemoveTaskResourcesAsync(context, source, task, stored, cancellationToken)
                        .ConfigureAwait(false);
            }
            // Steps are carried on a copy, never shared with the request's
            // snapshot.
            var localTask = RequestEntityCloner.Task(task);
            localTask.Steps = RemoteBackedSteps(stored);
            await _taskService.CompleteTaskMutationAsync(
                task.Id, localTask, isDeleted: false, originalTask: task,
                operation: TaskSynchronizerOperation.UpdateTask).ConfigureAwait(false);
            return;
        }
        // A target that is neither local nor usable remotely is refused before any write.
        if (!IsRemoteList(target))
            throw new InvalidOperationException(
                $"Task list {target.Id} is unavailable for {context.Request.Operation}.");

        WrittenResource written;
        List<AccountTaskStep> steps;
        // A missing source list is treated as an in-place update of the target.
        if (source == null || source.Id == target.Id)
        {
            using (await CalDavConnection.LockCalendarAsync(target.Id, cancellationToken).ConfigureAwait(false))
            {
                var previous = await LoadSnapshotAsync(context, target, task.Id, uid, cancellationToken)
                    .ConfigureAwait(false);
                // Only the fields the caller changed are written.
                var content = ToContent(task, uid, ChangedFields(original, task));
                written = await WriteTodoAsync(context.Settings, target, content, previous,
                        previous?.IcsContent, cancellationToken)
                    .ConfigureAwait(false);
                await SaveShadowAsync(context.Account.Id, target.Id, task.Id, uid, written).ConfigureAwait(false);
            }
            steps = RemoteBackedSteps(stored);
        }
        else
        {
            // Both lists are locked together for a cross-list move so neither side changes
            // mid-move.
            using (await LockListsAsync(source.Id, target.Id, cancellationToken).ConfigureAwait(false))
                (written, steps) = await MoveTaskResourcesAsync(
                    context, task, uid, source, sourceIsRemote, target, stored, cancellationToken)
                    .ConfigureAwait(false);
        }
        var remoteTask = BuildRemoteTask(task, target, uid, written.ETag, steps);
        // Runs after the write so recurrence details from the written resource override the plain
        // rule on the snapshot.
        ApplyAdvancedRecurrence(remoteTask, written, uid);
        await _taskService.CompleteTaskMutationAsync(
            task.Id, remoteTask, isDeleted: false, originalTask: task,
            operation: TaskSynchronizerOperation.UpdateTask).ConfigureAwait(false);
    }
}
