using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Tasks;
using Seldevex.Core.Requests;
using Seldevex.Core.Synchronizers.CalDav;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

public sealed partial class CalDavTaskSynchronizationEngine : ICalDavTaskSynchronizationEngine
{
    private static readonly string[] TaskComponents = ["VTODO"];

    /// <summary>
    /// Locks both lists for a move between them. When both ids are the same, only one lock is
    /// taken, so the same calendar is never locked twice.
    /// </summary>
    private static async Task<IDisposable> LockListsAsync(Guid first, Guid second, CancellationToken cancellationToken)
    {
        if (first == second)
        {
            return await CalDavConnection.LockCalendarAsync(first, cancellationToken).ConfigureAwait(false);
        }

        // Locks are always taken in ascending Guid order, so two calls with the same pair in
        // opposite order cannot each hold one lock while waiting for the other.
        var (lower, higher) = first.CompareTo(second) < 0 ? (first, second) : (second, first);
        var lowerLock = await CalDavConnection.LockCalendarAsync(lower, cancellationToken).ConfigureAwait(false);
        try
        {
            var higherLock = await CalDavConnection.LockCalendarAsync(higher, cancellationToken).ConfigureAwait(false);
            return new CompositeLock(lowerLock, higherLock);
        }
        catch
        {
            // If the second lock fails or is cancelled, the first is released before rethrowing,
            // so no lock is left held.
            lowerLock.Dispose();
            throw;
        }
    }

    private readonly record struct ListOutcome(int Downloaded, int Changed, int Deleted);

    private sealed record ListContext(
        MailAccount Account,
        CalDavConnectionSettings Settings,
        AccountTaskList List,
        CalDavCalendar Collection,
        ListSyncFlags Flags);

    private sealed record SyncCollectionDelta(
        IReadOnlyList<CalDavResource> Changes,
        string NextSyncToken);

    /// <summary>
    /// A null task gives an empty title and not-completed. Due and start dates keep only the date
    /// part.
    /// </summary>
    private static CalDavTodoContent ToContent(
        AccountTask? task,
        string uid,
        CalDavTodoFields fields = CalDavTodoFields.All)
    {
        return new CalDavTodoContent
        {
            Fields = fields,
            Uid = uid,
            Title = task?.Title ?? string.Empty,
            Notes = task?.Notes,
            DueDate = task?.DueDate?.Date,
            IsCompleted = task?.IsCompleted ?? false,
            CompletedAtUtc = task?.CompletedAtUtc,
            Priority = TaskFields.GetEffectivePriority(task),
            ReminderUtc = task?.ReminderAtUtc,
            Categories = TaskFields.GetCategories(task),
            StartDate = task?.StartDate?.Date,
            RecurrenceRule = TaskFields.NormalizeRecurrence(task?.Recurrence),
            CreatedAtUtc = task?.CreatedAtUtc,
        };
    }

    private static CalDavTodoContent ToContent(
        AccountTaskStep? step,
        string uid,
        string? parentUid,
        CalDavTodoFields fields = CalDavTodoFields.All)
        => new()
        {
            Fields = fields,
            Uid = uid,
            Title = step?.Title ?? string.Empty,
            IsCompleted = step?.IsCompleted ?? false,
            CreatedAtUtc = step?.CreatedAtUtc,
            ParentUid = parentUid,
            IsStep = true,
        };

    /// <summary>
    /// With no original, every field counts as changed. Otherwise only the differing fields are
    /// flagged, so the server receives just those. Null and empty text compare as equal.
    /// </summary>
    private static CalDavTodoFields ChangedFields(AccountTask? original, AccountTask edited)
    {
        if (original is null)
        {
            return CalDavTodoFields.All;
        }

        var fields = CalDavTodoFields.None;
        if (!string.Equals(original.Title ?? string.Empty, edited.Title ?? string.Empty, StringComparison.Ordinal))
            fields |= CalDavTodoFields.Title;
        if (!string.Equals(original.Notes ?? string.Empty, edited.Notes ?? string.Empty, StringComparison.Ordinal))
            fields |= CalDavTodoFields.Notes;
        // Only the date part is compared, so a change to the time of day alone is not sent.
        if (original.DueDate?.Date != edited.DueDate?.Date)
            fields |= CalDavTodoFields.DueDate;
        if (original.IsCompleted != edited.IsCompleted)
            fields |= CalDavTodoFields.Completed;
        if (TaskFields.GetEffectivePriority(original) != TaskFields.GetEffectivePriority(edited))
            fields |= CalDavTodoFields.Priority;
        if (original.ReminderAtUtc != edited.ReminderAtUtc)
            fields |= CalDavTodoFields.Reminder;
        if (!TaskFields.CategoriesEqual(original.Categories, edited.Categories))
            fields |= CalDavTodoFields.Categories;
        if (original.StartDate?.Date != edited.StartDate?.Date)
            fields |= CalDavTodoFields.StartDate;
        // Recurrence rules are compared after normalizing and without case, so a rule that only
        // differs in letter case does not count as an edit.
        if (!string.Equals(
                TaskFields.NormalizeRecurrence(original.Recurrence),
                TaskFields.NormalizeRecurrence(edited.Recurrence),
                StringComparison.OrdinalIgnoreCase))
            fields |= CalDavTodoFields.Recurrence;
        return fields;
    }

    private static CalDavTodoFields ChangedFields(AccountTaskStep? original, AccountTaskStep edited)
    {
        if (original is null)
        {
            return CalDavTodoFields.All;
        }

        var fields = CalDavTodoFields.None;
        if (!string.Equals(original.Title ?? string.Empty, edited.Title ?? string.Empty, StringComparison.Ordinal))
            fields |= CalDavTodoFields.Title;
        if (original.IsCompleted != edited.IsCompleted)
            fields |= CalDavTodoFields.Completed;
        return fields;
    }

    private static CalDavTodo? FindWrittenTodo(WrittenResource written, string uid)
        => TaskIcsBuilder.ParseTodos(written.IcsContent)
            .FirstOrDefault(todo => string.Equals(todo.Uid, uid, StringComparison.Ordinal));

    /// <summary>
    /// A repeating task that was sent as completed can come back from the server as an open
    /// successor. In that case the local copy takes the successor's open state and dates, so it
    /// rolls forward instead of staying completed.
    /// </summary>
    private static void ApplyAdvancedRecurrence(AccountTask remoteTask, WrittenResource written, string uid)
    {
        // Nothing changes unless the sent task was completed and the written resource holds an
        // open to-do with the same uid.
        if (!remoteTask.IsCompleted ||
            FindWrittenTodo(written, uid) is not CalDavTodo { IsCompleted: false } successor)
        {
            return;
        }

        remoteTask.IsCompleted = false;
        remoteTask.CompletedAtUtc = null;
        remoteTask.DueDate = successor.DueDate;
        remoteTask.StartDate = successor.StartDate;
        remoteTask.ReminderAtUtc = successor.ReminderUtc;
    }

    /// <summary>
    /// Builds a clone of the task tied to this list as a CalDAV item with the given uid and
    /// version. The caller's task object is not modified.
    /// </summary>
    private static AccountTask BuildRemoteTask(
        AccountTask task,
        AccountTaskList list,
        string uid,
        string? eTag,
        List<AccountTaskStep> steps)
    {
        var remoteTask = RequestEntityCloner.Task(task);
        remoteTask.TaskListId = list.Id;
        remoteTask.SourceKind = TaskSourceKind.CalDav;
        remoteTask.RemoteId = uid;
        remoteTask.RemoteVersion = KnownETag(eTag);
        remoteTask.Steps = steps;
        return remoteTask;
    }

    /// <summary>
    /// Keeps only the steps that already exist on the server and have no local change waiting.
    /// Steps with a pending mutation are left to their own requests. A null task gives an empty
    /// list.
    /// </summary>
    private static List<AccountTaskStep> RemoteBackedSteps(AccountTask? stored)
        => (stored?.Steps ?? new List<AccountTaskStep>())
            .Where(step => step.PendingMutation == TaskPendingMutation.None &&
                           !string.IsNullOrWhiteSpace(step.RemoteId))
            .Select(RequestEntityCloner.TaskStep)
            .ToList();

    /// <summary>
    /// The stored server id and version win over the requested ones, so a local edit keeps the
    /// identity the server knows. If the stored value is null, the requested value stays.
    /// </summary>
    private static void ApplyStoredTaskIdentity(AccountTask requested, AccountTask? stored)
    {
        if (stored is null)
        {
            return;
        }

        requested.RemoteId = stored.RemoteId ?? requested.RemoteId;
        requested.RemoteVersion = stored.RemoteVersion ?? requested.RemoteVersion;
    }

    private static void ApplyStoredStepIdentity(AccountTaskStep requested, AccountTaskStep? stored)
    {
        if (stored is null)
        {
            return;
        }

        requested.RemoteId = stored.RemoteId ?? requested.RemoteId;
        requested.RemoteVersion = stored.RemoteVersion ?? requested.RemoteVersion;
    }

    /// <summary>
    /// A blank or wildcard ETag is stored as empty, so it is never sent back as a real version.
    /// </summary>
    private static string KnownETag(string? value)
        => string.IsNullOrWhiteSpace(value) || value == "*" ? string.Empty : value;

    private sealed partial record TaskResourceShadow(
        string? ExactHref,
        string? ETag,
        List<CalendarIcsShadow> Items);
}
