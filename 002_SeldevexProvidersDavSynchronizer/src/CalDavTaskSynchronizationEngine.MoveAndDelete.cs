using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Serilog;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.CardDav;
using Seldevex.Core.Domain.Models.Synchronization;
using Seldevex.Core.Requests;
using Seldevex.Core.Synchronizers.CalDav;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

public sealed partial class CalDavTaskSynchronizationEngine : ICalDavTaskSynchronizationEngine
{
    /// <summary>
    /// A task and all of its steps leave their calendars at once, so the new resources are written
    /// and the old ones removed as a group. A target that refuses any member restores whatever
    /// already moved and leaves every resource where it was.
    /// </summary>
    private async Task<(WrittenResource Parent, List<AccountTaskStep> Steps)> MoveTaskResourcesAsync(
        RequestContext context, AccountTask task, string uid, AccountTaskList source, bool sourceIsRemote,
        AccountTaskList target, AccountTask stored, CancellationToken cancellationToken)
    {
        CalDavResourceSnapshot parentSnapshot = sourceIsRemote
            ? await LoadSnapshotAsync(context, source, task.Id, uid, cancellationToken).ConfigureAwait(false)
            : null;

        // —— 1. Which sub-tasks travel with the parent, and where their resources stand. ———————
        // Only steps that already own a remote resource move: one held back by an earlier, failed
        // mutation has nothing to remove at the source and does not join this transaction.
        var stepPlans = new List<(AccountTaskStep Step, string StepUid, CalDavResourceSnapshot Existing)>();
        foreach (AccountTaskStep step in stored?.Steps ?? new List<AccountTaskStep>())
        {
            // For a remote source a step without a RemoteId is skipped; for a local source every
            // step gets a uid, falling back to its id in "N" format.
            if (sourceIsRemote && string.IsNullOrWhiteSpace(step.RemoteId))
            {
                continue;
            }

            string stepUid = string.IsNullOrWhiteSpace(step.RemoteId) ? step.Id.ToString("N") : step.RemoteId;
            CalDavResourceSnapshot existing = sourceIsRemote
                ? await LoadSnapshotAsync(context, source, step.Id, stepUid, cancellationToken).ConfigureAwait(false)
                : null;
            stepPlans.Add((step, stepUid, existing));
        }

        // —— 2. Write everything new first; only once the target has confirmed all of it do the
        // old resources go away, parent last. A write the target refuses stops the move at once,
        // and anything already written is taken back, because a partial move would have the
        // parent and its sub-tasks living in two different calendars with no link between them.
        var writtenTargets = new List<WrittenResource>();
        var deletedSources = new List<(string StepUid, CalDavResourceSnapshot Snapshot)>();
        var stepWrites = new List<(AccountTaskStep Step, string StepUid, WrittenResource Written)>();
        WrittenResource parentWritten;

        try
        {
            // Parent first, then each step, all written in full at the target.
            parentWritten = await WriteTodoAsync(
                context.Settings,
                target,
                ToContent(task, uid, CalDavTodoFields.All),
                existing: null,
                parentSnapshot?.IcsContent,
                cancellationToken).ConfigureAwait(false);
            writtenTargets.Add(parentWritten);

            foreach (var (step, stepUid, existing) in stepPlans)
            {
                WrittenResource written = await WriteTodoAsync(
                    context.Settings,
                    target,
                    ToContent(step, stepUid, uid, CalDavTodoFields.All),
                    existing: null,
                    existing?.IcsContent,
                    cancellationToken).ConfigureAwait(false);
                writtenTargets.Add(written);
                stepWrites.Add((step, stepUid, written));
            }

            // Step sources are removed before the parent's, so the parent is the last thing to
            // leave the source calendar.
            foreach (var (step, stepUid, existing) in stepPlans)
            {
                // A step with no source snapshot has nothing to delete, for example when the
                // source list is local.
                if (existing == null)
                {
                    continue;
                }

                await DeleteRemoteAsync(context.Settings, existing.ExactHref, existing.ETag, cancellationToken)
                    .ConfigureAwait(false);
                deletedSources.Add((stepUid, existing));
            }

            if (parentSnapshot != null)
            {
                await DeleteRemoteAsync(context.Settings, parentSnapshot.ExactHref, parentSnapshot.ETag, cancellationToken)
                    .ConfigureAwait(false);
                deletedSources.Add((uid, parentSnapshot));
            }
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Moving CalDAV task {Uid} from {Source} to {Target} failed; restoring the server copies",
                uid, source.Title, target.Title);
            await RollBackMoveAsync(context.Settings, source, writtenTargets, deletedSources).ConfigureAwait(false);
            // The original exception is rethrown after rollback, so the caller still sees the move
            // as failed.
            throw;
        }

        // The local shadows and ICS files key by task id, and the id does not change: only the
        // server-side rows need rewriting. The shadow written here is what lets the collection
        // walk attribute the href to the same local identity from the next sync onwards.
        await _icsFileService.DeleteCalendarItemIcsAsync(context.Account.Id, task.Id).ConfigureAwait(false);
        await SaveShadowAsync(context.Account.Id, target.Id, task.Id, uid, parentWritten).ConfigureAwait(false);

        var moved = new List<AccountTaskStep>();
        foreach (var (step, stepUid, stepWritten) in stepWrites)
        {
            await _icsFileService.DeleteCalendarItemIcsAsync(context.Account.Id, step.Id).ConfigureAwait(false);
            await SaveShadowAsync(context.Account.Id, target.Id, step.Id, stepUid, stepWritten).ConfigureAwait(false);

            AccountTaskStep settled = RequestEntityCloner.TaskStep(step);
            settled.RemoteId = stepUid;
            // The stored step carries the uid and ETag the target confirmed, making the next
            // update conditional on this write.
            settled.RemoteVersion = KnownETag(stepWritten.ETag);
            settled.SourceKind = TaskSourceKind.CalDav;
            moved.Add(settled);
        }

        return (parentWritten, moved);
    }

    /// <summary>
    /// Restores the source resources a failed move took away and removes the new copies at the
    /// target, so an aborted move leaves every task and step exactly where it started.
    /// </summary>
    private async Task RollBackMoveAsync(
        CalDavConnectionSettings settings,
        AccountTaskList source,
        IReadOnlyList<WrittenResource> writtenTargets,
        IReadOnlyList<(string StepUid, CalDavResourceSnapshot Snapshot)> deletedSources)
    {
        foreach ((string deletedUid, CalDavResourceSnapshot snapshot) in deletedSources)
        {
            try
            {
                // A plain create-only PUT back to the href the delete just removed: the resource is
                // the same object that existed a moment ago.
                await _client.UpsertCalendarEventAsync(settings, new CalDavCalendar { RemoteCalendarId = source.RemoteId },
                    new CalDavWriteRequest
                    {
                        RemoteEventId = deletedUid,
                        ExactHref = snapshot.ExactHref,
                        ETag = string.Empty,
                        IcsContent = snapshot.IcsContent,
                        CreateOnly = true
                    }, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Could not restore CalDAV task resource {Href} after a failed move", snapshot.ExactHref);
            }
        }

        // Target copies are removed after the sources are restored, so at no point during rollback
        // is a task absent from both calendars.
        foreach (WrittenResource written in writtenTargets)
        {
            try
            {
                await DeleteRemoteAsync(settings, written.Href, written.ETag, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Could not remove CalDAV task resource {Href} after a failed move", written.Href);
            }
        }
    }

    /// <summary>
    /// Removes the live task and all sub-task resources from its task list.
    /// </summary>
    private async Task DeleteTaskAsync(RequestContext context, CancellationToken cancellationToken)
    {
        AccountTask task = context.Request.Task ?? context.Request.OriginalTask
            ?? throw new InvalidOperationException("The task mutation has no task snapshot.");

        // Repair a connector/request copy that lost its identity fields before deriving resource
        // hrefs.
        AccountTask stored = await _taskService.GetTaskAsync(task.Id).ConfigureAwait(false);
        // The identity must be repaired before RemoteId is read for hrefs in
        // RemoveTaskResourcesAsync.
        ApplyStoredTaskIdentity(task, stored);

        AccountTaskList list = await _taskService.GetTaskListAsync(task.TaskListId).ConfigureAwait(false);

        // For a local or missing list nothing remote is removed, but the local deletion still
        // completes below.
        if (list != null && IsRemoteList(list))
        {
            // Exclude a concurrent listing reconcile while the resources and local rows move together.
            using (await CalDavConnection.LockCalendarAsync(list.Id, cancellationToken).ConfigureAwait(false))
            {
                await RemoveTaskResourcesAsync(context, list, task, stored, cancellationToken).ConfigureAwait(false);
            }
        }

        await _taskService.CompleteTaskMutationAsync(
            task.Id, task, true, task, TaskSynchronizerOperation.DeleteTask).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes every remote resource and local shadow/ICS that belongs to one task. Parent-linked
    /// sub-task resources are found through the VTODO <c>RELATED-TO</c>, which an older parent
    /// created before the child existed might not name, so the id sources are unioned.
    /// </summary>
    private async Task RemoveTaskResourcesAsync(RequestContext context, AccountTaskList list, AccountTask task,
        AccountTask stored, CancellationToken cancellationToken)
    {
        Guid accountId = context.Account.Id;
        string uid = task.RemoteId;

        // Step ids are unioned from the request copy, the original and the stored task, so a step
        // known to only one of them is still removed.
        var stepIds = new HashSet<Guid>((task.Steps ?? new List<AccountTaskStep>())
            .Concat(context.Request.OriginalTask?.Steps ?? new List<AccountTaskStep>())
            .Concat(stored?.Steps ?? new List<AccountTaskStep>())
            .Select(step => step.Id));

        if (!string.IsNullOrWhiteSpace(uid))
        {
            List<AccountTask> liveTasks = await _taskService.GetTasksAsync(
                accountId,
                listId: list.Id,
                view: TaskViewKind.Active).ConfigureAwait(false) ?? new List<AccountTask>();
            var liveIds = new HashSet<Guid>(
                liveTasks.Select(item => item.Id)
                    .Concat(liveTasks.SelectMany(item => item.Steps ?? new List<AccountTaskStep>()).Select(step => step.Id)));

            IReadOnlyList<CalendarIcsShadow> shadows = await _icsFileService
                .GetCalendarIcsShadowsAsync(accountId, list.Id).ConfigureAwait(false);

            foreach (CalendarIcsShadow shadow in shadows ?? Array.Empty<CalendarIcsShadow>())
            {
                // Shadows already counted, or belonging to a live task or step, are skipped so
                // their resources are not loaded needlessly.
                if (shadow.CalendarItemId == task.Id || stepIds.Contains(shadow.CalendarItemId)
                    || liveIds.Contains(shadow.CalendarItemId))
                {
                    continue;
                }

                var resource = await LoadStoredResourceAsync(
                    accountId, list.Id, shadow.CalendarItemId, shadow.RemoteEventId).ConfigureAwait(false);

                // An orphan shadow is adopted as a step only when its VTODO names this task's uid
                // as parent (ordinal comparison).
                if (string.Equals(resource?.Todo.ParentUid, uid, StringComparison.Ordinal))
                {
                    stepIds.Add(shadow.CalendarItemId);
                }
            }
        }

        foreach (Guid stepId in stepIds)
        {
            // Steps are deleted one at a time, and cancellation can stop between them; steps
            // already removed stay removed.
            cancellationToken.ThrowIfCancellationRequested();

            CalDavResourceSnapshot stepSnapshot = await _icsFileService
                .GetCalendarItemIcsAsync(accountId, list.Id, stepId).ConfigureAwait(false);

            if (stepSnapshot != null && !string.IsNullOrWhiteSpace(stepSnapshot.ExactHref))
            {
                await DeleteRemoteAsync(context.Settings, stepSnapshot.ExactHref, stepSnapshot.ETag, cancellationToken)
                    .ConfigureAwait(false);
            }

            await _icsFileService.DeleteCalendarItemIcsAsync(accountId, stepId).ConfigureAwait(false);
        }

        // The parent goes last, after all its children, matching the order used when moving.
        CalDavResourceSnapshot parentSnapshot = await LoadSnapshotAsync(context, list, task.Id, uid, cancellationToken).ConfigureAwait(false);

        if (parentSnapshot != null)
        {
            await DeleteRemoteAsync(context.Settings, parentSnapshot.ExactHref, parentSnapshot.ETag, cancellationToken)
                .ConfigureAwait(false);
        }

        await _icsFileService.DeleteCalendarItemIcsAsync(accountId, task.Id).ConfigureAwait(false);
    }

    private async Task WriteStepAsync(RequestContext context, CancellationToken cancellationToken)
    {
        TaskSynchronizerOperation operation = context.Request.Operation;

        AccountTaskStep step = context.Request.Step
            ?? throw new InvalidOperationException("The step mutation has no step snapshot.");

        AccountTask parent = await _taskService.GetTaskAsync(step.TaskId).ConfigureAwait(false)
            ?? throw new InvalidOperationException($"Task {step.TaskId} is unavailable for {operation}.");

        if (string.IsNullOrWhiteSpace(parent.RemoteId))
        {
            throw new InvalidOperationException($"Task {parent.Id} has no CalDAV identity for {operation}.");
        }

        // The stored step supplies identity fields the request copy may lack, before the uid is
        // derived from them.
        ApplyStoredStepIdentity(step, parent.Steps?.FirstOrDefault(item => item.Id == step.Id));

        AccountTaskList list = await RequireRemoteListAsync(parent.TaskListId, operation).ConfigureAwait(false);
        string uid = string.IsNullOrWhiteSpace(step.RemoteId) ? step.Id.ToString("N") : step.RemoteId;

        WrittenResource written;
        using (await CalDavConnection.LockCalendarAsync(list.Id, cancellationToken).ConfigureAwait(false))
        {
            // Only an update loads the existing resource and sends just the changed fields; a
            // create writes every field with no precondition.
            CalDavResourceSnapshot existing = operation == TaskSynchronizerOperation.UpdateStep
                ? await LoadSnapshotAsync(context, list, step.Id, uid, cancellationToken).ConfigureAwait(false)
                : null;
            CalDavTodoFields fields = operation == TaskSynchronizerOperation.UpdateStep
                ? ChangedFields(context.Request.OriginalStep, step)
                : CalDavTodoFields.All;

            written = await WriteTodoAsync(context.Settings, list, ToContent(step, uid, parent.RemoteId, fields),
                existing, existing?.IcsContent, cancellationToken).ConfigureAwait(false);
            // The shadow is saved inside the lock so a concurrent listing reconcile sees the href
            // and the ETag together.
            await SaveShadowAsync(context.Account.Id, list.Id, step.Id, uid, written).ConfigureAwait(false);
        }

        AccountTaskStep persistedStep = RequestEntityCloner.TaskStep(step);
        persistedStep.TaskId = parent.Id;
        persistedStep.RemoteId = uid;
        persistedStep.RemoteVersion = KnownETag(written.ETag);
        persistedStep.SourceKind = TaskSourceKind.CalDav;

        // A completion the server did not keep is reported locally as not completed, so the stored
        // step follows what the server confirmed.
        if (persistedStep.IsCompleted)
        {
            CalDavTodo confirmed = FindWrittenTodo(written, uid);

            if (confirmed != null && !confirmed.IsCompleted)
            {
                persistedStep.IsCompleted = false;
            }
        }

        await _taskService.CompleteStepMutationAsync(
            step.Id, persistedStep, completeNow: false, originalStep: step, operation).ConfigureAwait(false);
    }

    private async Task DeleteStepAsync(RequestContext context, CancellationToken cancellationToken)
    {
        AccountTaskStep step = context.Request.Step ?? context.Request.OriginalStep
            ?? throw new InvalidOperationException("The step mutation has no step snapshot.");

        // A missing parent or a local list skips the remote delete; the local step and its ICS are
        // still removed.
        AccountTask parent = await _taskService.GetTaskAsync(step.TaskId).ConfigureAwait(false);
        AccountTaskList list = parent == null ? null : await _taskService.GetTaskListAsync(parent.TaskListId).ConfigureAwait(false);

        if (list != null && IsRemoteList(list))
        {
            using (await CalDavConnection.LockCalendarAsync(list.Id, cancellationToken).ConfigureAwait(false))
            {
                CalDavResourceSnapshot existing = await LoadSnapshotAsync(context, list, step.Id, step.RemoteId, cancellationToken).ConfigureAwait(false);

                if (existing != null)
                {
                    await DeleteRemoteAsync(context.Settings, existing.ExactHref, existing.ETag, cancellationToken)
                        .ConfigureAwait(false);
                }
            }
        }

        await _taskService.CompleteStepMutationAsync(
            step.Id, step, true, step, TaskSynchronizerOperation.DeleteStep).ConfigureAwait(false);
        // The ICS shadow is dropped only after the mutation completes, so a failure before that
        // point keeps the href for a retry.
        await _icsFileService.DeleteCalendarItemIcsAsync(context.Account.Id, step.Id).ConfigureAwait(false);
    }

    /// <summary>
    /// Uses the locally stored copy when it is complete; otherwise fetches the resource by its
    /// known or derived href. A resource that is gone, empty or no longer holds the VTODO yields null.
    /// </summary>
    private async Task<CalDavResourceSnapshot> LoadSnapshotAsync(
        RequestContext context,
        AccountTaskList list,
        Guid itemId,
        string uid,
        CancellationToken cancellationToken)
    {
        CalDavResourceSnapshot stored = await _icsFileService
            .GetCalendarItemIcsAsync(context.Account.Id, list.Id, itemId).ConfigureAwait(false);

        // All three of href, content and ETag must be present for the stored copy to stand in for
        // the server; a copy missing any of them still lends its href to the fetch below.
        if (stored != null
            && !string.IsNullOrWhiteSpace(stored.ExactHref)
            && !string.IsNullOrWhiteSpace(stored.IcsContent)
            && !string.IsNullOrWhiteSpace(stored.ETag))
        {
            return stored;
        }

        // A stored href wins over a derived one; without either a uid or a list remote id there is
        // nothing to fetch, and the snapshot is null.
        string href = !string.IsNullOrWhiteSpace(stored?.ExactHref)
            ? stored.ExactHref
            : !string.IsNullOrWhiteSpace(uid) && !string.IsNullOrWhiteSpace(list.RemoteId)
                ? BuildResourceHref(list.RemoteId, uid)
                : null;

        if (href == null)
        {
            return null;
        }

        CalDavResource resource;

        try
        {
            resource = await _client.GetEventResourceAsync(context.Settings, href, cancellationToken).ConfigureAwait(false);
        }
        catch (DavRequestException ex) when (ex.StatusCode == 404 || ex.StatusCode == 410)
        {
            Logger.Information("CalDAV task resource {Href} is gone ({StatusCode})", href, ex.StatusCode);
            return null;
        }

        if (resource == null || resource.IsDeleted || string.IsNullOrWhiteSpace(resource.IcsContent))
        {
            return null;
        }

        // The href may be derived from the uid, so a resource found there is only accepted if one
        // of its VTODOs carries that exact uid (ordinal comparison); otherwise it is treated as
        // absent.
        if (!string.IsNullOrWhiteSpace(uid)
            && !TaskIcsBuilder.ParseTodos(resource.IcsContent)
                .Any(todo => string.Equals(todo.Uid, uid, StringComparison.Ordinal)))
        {
            return null;
        }

        return ToSnapshot(resource);
    }

    private static CalDavResourceSnapshot ToSnapshot(CalDavResource resource)
    {
        string eTag = StrongETag(resource.ETag);

        return new CalDavResourceSnapshot
        {
            ExactHref = resource.ExactHref,
            ETag = string.IsNullOrEmpty(eTag) ? "*" : eTag,
            IcsContent = resource.IcsContent
        };
    }

    /// <summary>
    /// A strong entity tag only: weak ETags are never sent, and a resource reporting one is treated
    /// as unconditionally replaceable, exactly like a server giving no ETag at all.
    /// </summary>
    internal static string StrongETag(string value)
    {
        string trimmed = value?.Trim();
        // "W/" is compared case-insensitively, so a tag reported as "w/..." is treated as weak
        // too; a null or blank value also yields an empty string.
        return !string.IsNullOrEmpty(trimmed) && !trimmed.StartsWith("W/", StringComparison.OrdinalIgnoreCase)
            ? trimmed
            : string.Empty;
    }

    private Task DeleteRemoteAsync(CalDavConnectionSettings settings, string href, string eTag, CancellationToken cancellationToken)
    {
        string normalized = StrongETag(eTag);
        // An empty strong tag falls back to "*", which deletes whatever currently sits at the
        // href.
        return _client.DeleteCalendarEventAsync(settings, href, normalized.Length > 0 ? normalized : "*", cancellationToken);
    }

    private Task SaveShadowAsync(Guid accountId, Guid listId, Guid itemId, string uid, WrittenResource written)
    {
        return _icsFileService.SaveCalendarItemIcsAsync(accountId, listId, itemId, uid, written.Href,
            KnownETag(written.ETag), written.IcsContent);
    }

    private static string BuildResourceHref(string remoteCalendarId, string uid)
    {
        var collection = new Uri(remoteCalendarId.TrimEnd('/') + "/", UriKind.Absolute);
        return new Uri(collection, Uri.EscapeDataString(uid) + ".ics").AbsoluteUri;
    }

    private async Task<AccountTaskList> RequireRemoteListAsync(Guid listId, TaskSynchronizerOperation operation)
    {
        AccountTaskList list = await _taskService.GetTaskListAsync(listId).ConfigureAwait(false);

        return IsRemoteList(list) ? list
            : throw new InvalidOperationException($"Task list {listId} is unavailable for {operation}.");
    }

    private static bool IsRemoteList(AccountTaskList list)
    {
        return list != null
               && list.SourceKind == TaskSourceKind.CalDav
               && !string.IsNullOrWhiteSpace(list.RemoteId);
    }
}
