using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Accounts;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Connectivity;
using Seldevex.Core.Synchronizers.CalDav;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

public sealed partial class CalDavTaskSynchronizationEngine : ICalDavTaskSynchronizationEngine
{
    private async Task<HierarchyPlan> BuildHierarchyAsync(Guid accountId,
                                                          AccountTaskList list,
                                                          IReadOnlyList<AccountTask> storedTasks,
                                                          Dictionary<string, TaskResourceShadow> shadows,
                                                          Dictionary<string, AppliedResource> applied,
                                                          HashSet<string> deletedUids)
    {
        // TryAdd keeps the first item when RemoteIds are duplicated, so later duplicates are
        // ignored and do not throw.
        var storedTaskByUid = new Dictionary<string, AccountTask>(StringComparer.Ordinal);
        var storedStepByUid = new Dictionary<string, (AccountTaskStep Step, AccountTask Parent)>(StringComparer.Ordinal);

        foreach (var task in storedTasks)
        {
            if (!string.IsNullOrWhiteSpace(task.RemoteId))
                storedTaskByUid.TryAdd(task.RemoteId!, task);

            foreach (var step in task.Steps ?? [])
            {
                if (!string.IsNullOrWhiteSpace(step.RemoteId))
                    storedStepByUid.TryAdd(step.RemoteId!, (step, task));
            }
        }

        // Maps each UID to its parent UID, null for a main task. Later passes overwrite earlier
        // ones in this order: stored tasks, stored steps, server changes, deletions.
        var parentOf = new Dictionary<string, string?>(StringComparer.Ordinal);
        string? ContainerFor(string uid) => parentOf.TryGetValue(uid, out var parent) ? parent : null;

        foreach (var storedTask in storedTaskByUid.Keys)
            parentOf[storedTask] = null;

        foreach (var storedStep in storedStepByUid)
        {
            var uid = storedStep.Key;
            var entry = storedStep.Value;
            parentOf[uid] = string.IsNullOrWhiteSpace(entry.Parent.RemoteId) ? null : entry.Parent.RemoteId;
        }

        // Server data overrides the stored structure, so a changed ParentUid moves an item.
        foreach (var resource in applied)
            parentOf[resource.Key] = resource.Value.Todo.ParentUid;

        foreach (var uid in deletedUids)
            parentOf.Remove(uid);

        foreach (var storedStep in storedStepByUid.ToList())
        {
            var uid = storedStep.Key;
            var entry = storedStep.Value;
            if (applied.ContainsKey(uid))
                continue;
            // Steps that are deleted (no longer in parentOf), or whose parent has not changed,
            // keep their stored data.
            if (!parentOf.ContainsKey(uid) || string.Equals(ContainerFor(uid), entry.Parent.RemoteId, StringComparison.Ordinal))
                continue;
            var loaded = await LoadStoredResourceAsync(accountId, list.Id, entry.Step.Id, uid).ConfigureAwait(false);
            applied[uid] = loaded ?? new AppliedResource(new CalDavTodo
            {
                Uid = uid,
                Summary = entry.Step.Title,
                Status = entry.Step.IsCompleted ? "COMPLETED" : string.Empty
            }, string.Empty, entry.Step.RemoteVersion ?? string.Empty, string.Empty, false);
            parentOf[uid] = applied[uid].Todo.ParentUid;
        }
        var roots = new List<string>();
        var rootSet = new HashSet<string>(StringComparer.Ordinal);
        void AddRoot(string uid) { if (rootSet.Add(uid)) roots.Add(uid); }

        // Each changed item adds the tree it now belongs to, and a changed stored step also adds
        // its old parent, so that parent is rebuilt without the step. A root is added only once,
        // in first-seen order.
        foreach (var uid in applied.Keys)
        {
            AddRoot(ContainerFor(uid) ?? uid);
            if (storedStepByUid.TryGetValue(uid, out var step))
                AddRoot(step.Parent.RemoteId!);
        }

        // A deleted step's old parent must be rebuilt so the step drops out of its list.
        foreach (var uid in deletedUids)
        {
            if (storedStepByUid.TryGetValue(uid, out var step))
                AddRoot(step.Parent.RemoteId!);
        }

        var childrenOf = parentOf
            .Select(pair => (Child: pair.Key, Parent: pair.Value))
            .Where(item => item.Parent is not null)
            .GroupBy(item => item.Parent!, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.Select(item => item.Child).ToList(), StringComparer.Ordinal);

        var storedTodoCache = new Dictionary<Guid, CalDavTodo?>();
        var tasks = new List<AccountTask>();
        var authoritativeParents = new List<string>();

        foreach (var uid in roots)
        {
            AccountTask? task;
            if (applied.TryGetValue(uid, out var updated))
                task = MapTask(updated, list, storedTaskByUid.TryGetValue(uid, out var storedRoot) ? storedRoot.Id : null);
            else
                task = storedTaskByUid.TryGetValue(uid, out var storedRootTask) ? CloneStoredTask(storedRootTask) : null;
            // A root with neither server data nor a stored task (for example a parent UID that is
            // not known here) produces no task, and its children are skipped with it.
            if (task is null)
                continue;

            var entries = new List<(AccountTaskStep Step, CalDavTodo? Todo)>();
            foreach (var childUid in childrenOf.TryGetValue(uid, out var children) ? children : [])
            {
                if (applied.TryGetValue(childUid, out var childResource))
                {
                    entries.Add((MapStep(childResource, list, storedStepByUid.TryGetValue(childUid, out var storedChild) ? storedChild.Step.Id : null), childResource.Todo));
                    continue;
                }

                if (!storedStepByUid.TryGetValue(childUid, out var stored))
                    continue;

                // The cache is keyed by step Id, so each stored file is read at most once, and a
                // missing file is cached as null.
                if (!storedTodoCache.TryGetValue(stored.Step.Id, out var todo))
                {
                    todo = (await LoadStoredResourceAsync(accountId, list.Id, stored.Step.Id, childUid).ConfigureAwait(false))?.Todo;
                    storedTodoCache[stored.Step.Id] = todo;
                }
                entries.Add((CloneStoredStep(stored.Step), todo));
            }

            var orderedSteps = entries.OrderBy(item => item.Todo?.SortOrder ?? 0).ThenBy(item => item.Todo?.CreatedUtc ?? item.Todo?.DtStampUtc ?? DateTime.MaxValue).ThenBy(item => item.Step.Order).ThenBy(item => item.Step.RemoteId, StringComparer.Ordinal).Select(item => item.Step).ToList();
            for (var index = 0; index < orderedSteps.Count; index++)
                orderedSteps[index].Order = index;
            task.Steps = orderedSteps;
            tasks.Add(task);
            // These parents' step lists were fully rebuilt here, so their stored steps can be
            // replaced by this set.
            authoritativeParents.Add(uid);
        }

        var deletedTasks = deletedUids.Where(storedTaskByUid.ContainsKey).ToList();
        var deletedSteps = deletedUids.Where(storedStepByUid.ContainsKey).ToList();
        return new HierarchyPlan(tasks, deletedTasks, deletedSteps, authoritativeParents);
    }

    private async Task UpdateShadowsAsync(Guid accountId,
                                          Guid listId,
                                          Dictionary<string, TaskResourceShadow> shadows,
                                          Dictionary<string, AppliedResource> applied,
                                          HashSet<string> deletedKeys,
                                          HashSet<string> deletedUids)
    {
        var storedTasks = await _taskService.GetTasksAsync(accountId, listId, TaskViewKind.AllTasks).ConfigureAwait(false) ?? [];
        var idsByUid = new Dictionary<string, Guid>(StringComparer.Ordinal);
        foreach (var storedTask in storedTasks)
        {
            if (!string.IsNullOrWhiteSpace(storedTask.RemoteId))
                idsByUid.TryAdd(storedTask.RemoteId!, storedTask.Id);
            foreach (var step in storedTask.Steps ?? [])
            {
                if (!string.IsNullOrWhiteSpace(step.RemoteId))
                    idsByUid.TryAdd(step.RemoteId!, step.Id);
            }
        }

        // Groups shadow items by remote UID, so copies stored under an earlier href can be found
        // after the resource moves.
        var shadowsByUid = shadows.Values.SelectMany(shadow => shadow.Items)
                                         .Where(item => !string.IsNullOrWhiteSpace(item.RemoteEventId))
                                         .GroupBy(item => item.RemoteEventId!, StringComparer.Ordinal)
                                         .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.Ordinal);
        var saves = new List<(Guid Id, string Uid, AppliedResource Resource)>();
        var removeShadowIds = new HashSet<Guid>();

        foreach (var key in deletedKeys)
        {
            if (shadows.TryGetValue(key, out var oldShadow))
                removeShadowIds.UnionWith(oldShadow.Items.Select(item => item.CalendarItemId));
        }

        foreach (var uid in deletedUids)
        {
            if (shadowsByUid.TryGetValue(uid, out var oldItems))
                removeShadowIds.UnionWith(oldItems.Select(item => item.CalendarItemId));
        }

        foreach (var resource in applied)
        {
            var uid = resource.Key;
            var value = resource.Value;
            // Only items with an href, file content and a local item Id are saved. Others keep
            // their current shadow.
            if (string.IsNullOrWhiteSpace(value.Href) || string.IsNullOrWhiteSpace(value.IcsContent) || !idsByUid.TryGetValue(uid, out var id))
                continue;

            saves.Add((id, uid, value));
            // Other items stored under the same href, or under the same UID, are superseded by
            // this one.
            if (shadows.TryGetValue(CalDavSynchronizationEngine.ResourceKey(value.Href), out var newShadow))
                removeShadowIds.UnionWith(newShadow.Items.Where(item => item.CalendarItemId != id).Select(item => item.CalendarItemId));
            if (shadowsByUid.TryGetValue(uid, out var oldItems))
                removeShadowIds.UnionWith(oldItems.Where(item => item.CalendarItemId != id).Select(item => item.CalendarItemId));
        }

        // An Id being saved is never deleted, even if another rule marked it, because the save
        // rewrites its file.
        removeShadowIds.ExceptWith(saves.Select(save => save.Id));

        // Deletes run before saves, so a save is never followed by removal of the same file.
        foreach (var removeId in removeShadowIds)
            await _icsFileService.DeleteCalendarItemIcsAsync(accountId, removeId).ConfigureAwait(false);

        foreach (var save in saves)
            await _icsFileService.SaveCalendarItemIcsAsync(accountId, listId, save.Id, save.Uid, save.Resource.Href, save.Resource.ETag, save.Resource.IcsContent).ConfigureAwait(false);
    }

    private async Task<AppliedResource?> LoadStoredResourceAsync(Guid accountId, Guid listId, Guid itemId, string uid)
    {
        var snapshot = await _icsFileService.GetCalendarItemIcsAsync(accountId, listId, itemId).ConfigureAwait(false);
        if (snapshot is null || string.IsNullOrWhiteSpace(snapshot.IcsContent))
            return null;

        var todo = TaskIcsBuilder.ParseTodos(snapshot.IcsContent).FirstOrDefault(item => string.Equals(item.Uid, uid, StringComparison.Ordinal));
        return todo is null ? null : new AppliedResource(todo, snapshot.ExactHref, snapshot.ETag ?? string.Empty, snapshot.IcsContent, false);
    }
}
