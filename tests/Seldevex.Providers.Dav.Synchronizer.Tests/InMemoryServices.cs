using Itenso.TimePeriod;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Accounts;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Synchronization;
using Seldevex.Core.Integration.Processors;
using Seldevex.Core.Providers;
using Seldevex.Core.Requests;
using Seldevex.Services.Interfaces;

namespace Seldevex.Providers.Dav.Synchronizer.Tests;

/// <summary>
/// The application's local task store, in memory. Reads hand out copies, as a database would.
/// </summary>
public sealed class InMemoryTaskService : ITaskService
{
    public List<AccountTaskList> Lists { get; } = [];
    public List<AccountTask> Tasks { get; } = [];

    public Task<List<AccountTaskList>> GetTaskListsAsync() => Task.FromResult(Lists.Select(RequestEntityCloner.TaskList).ToList());

    public Task<List<AccountTaskList>> GetTaskListsAsync(Guid accountId)
        => Task.FromResult(Lists.Where(list => list.MailAccountId == accountId).Select(RequestEntityCloner.TaskList).ToList());

    /// <summary>
    /// An unknown id yields null despite the non-nullable return type.
    /// </summary>
    public Task<AccountTaskList> GetTaskListAsync(Guid taskListId)
        => Task.FromResult(Lists.Where(list => list.Id == taskListId).Select(RequestEntityCloner.TaskList).FirstOrDefault()!);

    public Task<List<AccountTask>> GetTasksAsync(Guid accountId) => Task.FromResult(Tasks.Where(task => task.MailAccountId == accountId).Select(Copy).ToList());

    public Task<AccountTask> GetTaskAsync(Guid taskId) => Task.FromResult(Tasks.Where(task => task.Id == taskId).Select(Copy).FirstOrDefault()!);

    /// <summary>
    /// Only the list id filters, not the account. Any view other than AllTasks drops completed
    /// tasks.
    /// </summary>
    public Task<List<AccountTask>> GetTasksAsync(Guid accountId, Guid listId, TaskViewKind view = TaskViewKind.AllTasks)
        => Task.FromResult(Tasks.Where(task => task.TaskListId == listId && (view == TaskViewKind.AllTasks || !task.IsCompleted)).Select(Copy).ToList());

    public Task ApplyTaskTopologyDeltaAsync(TaskTopologyDelta delta)
    {
        // Lists match on account, source kind and remote id. A new one is stored as a copy, and
        // then both new and existing lists take the delta's title, colour and flags.
        foreach (var list in delta.Lists)
        {
            var stored = Lists.FirstOrDefault(item => item.MailAccountId == delta.MailAccountId && item.SourceKind == delta.SourceKind && item.RemoteId == list.RemoteId);
            if (stored is null)
            {
                stored = RequestEntityCloner.TaskList(list);
                // A new list keeps the delta's Id unless it is Guid.Empty, in which case it gets a
                // fresh one. An existing list keeps its stored Id.
                stored.Id = list.Id == Guid.Empty ? Guid.NewGuid() : list.Id;
                Lists.Add(stored);
            }

            stored.Title = list.Title;
            stored.ColorHex = list.ColorHex;
            stored.IsReadOnly = list.IsReadOnly;
            stored.HoldsCalendarEvents = list.HoldsCalendarEvents;
        }

        // Reconciling removes this account's lists of this source kind that the delta no longer
        // names, together with their tasks. Stored A, B and C with a delta of A and B removes C;
        // an empty delta removes them all.
        if (delta.ReconcileLists)
        {
            var names = delta.Lists.Select(list => list.RemoteId).ToHashSet();
            // ToList takes a snapshot so that removing from Lists inside the loop is allowed.
            foreach (var gone in Lists.Where(list => list.MailAccountId == delta.MailAccountId && list.SourceKind == delta.SourceKind && !names.Contains(list.RemoteId)).ToList())
            {
                Lists.Remove(gone);
                Tasks.RemoveAll(task => task.TaskListId == gone.Id);
            }
        }

        return Task.CompletedTask;
    }

    public Task ApplyTaskHierarchyDeltaAsync(TaskHierarchyDelta delta)
    {
        // Single throws when the target list is not stored.
        var list = Lists.Single(item => item.Id == delta.TaskListId);
        foreach (var task in delta.Tasks)
        {
            // Tasks match by list and remote id. A match keeps its stored Id and its stored steps,
            // unless the task's remote id is listed as authoritative for steps, in which case the
            // delta's steps replace them.
            var stored = Tasks.FirstOrDefault(item => item.TaskListId == list.Id && item.RemoteId == task.RemoteId);
            var copy = Copy(task);
            copy.TaskListId = list.Id;
            if (stored is not null)
            {
                copy.Id = stored.Id;
                if (!delta.AuthoritativeStepParentRemoteIds.Contains(task.RemoteId))
                    copy.Steps = stored.Steps;
                Tasks.Remove(stored);
            }

            // Steps are pointed at the final task Id; for a new task that is whatever Id the delta
            // carried.
            copy.Steps.ForEach(step => step.TaskId = copy.Id);
            Tasks.Add(copy);
        }

        // Deletions run after the upserts, so a task both sent and deleted in the same delta ends
        // up removed.
        Tasks.RemoveAll(task => task.TaskListId == list.Id && delta.DeletedTaskRemoteIds.Contains(task.RemoteId));
        // Step deletions match by remote id across every task in the list.
        foreach (var task in Tasks.Where(task => task.TaskListId == list.Id))
            task.Steps.RemoveAll(step => delta.DeletedStepRemoteIds.Contains(step.RemoteId));

        // The delta link is recorded only after all changes are applied.
        list.TaskDeltaLink = delta.TaskDeltaLink;
        return Task.CompletedTask;
    }

    public Task ApplyRemoteTaskListMetadataAsync(Guid taskListId, Guid? groupId, string colorHex)
    {
        var list = Lists.Single(item => item.Id == taskListId);
        list.GroupId = groupId;
        list.ColorHex = colorHex;
        return Task.CompletedTask;
    }

    public Task CommitTaskListDeltaLinkAsync(Guid taskListId, string deltaLink)
    {
        Lists.Single(item => item.Id == taskListId).ListDeltaLink = deltaLink;
        return Task.CompletedTask;
    }

    public Task UpsertRemoteTaskListAsync(AccountTaskList list) => CompleteListMutationAsync(list.Id, list);

    /// <summary>
    /// Replaces the list by Id with a copy of the given one and clears PendingMutation. A deletion
    /// drops the list and all its tasks instead.
    /// </summary>
    public Task CompleteListMutationAsync(Guid taskListId, AccountTaskList list, bool isDeleted = false)
    {
        // The old row is captured before removal so that its delta links survive when the incoming
        // list carries none.
        var stored = Lists.FirstOrDefault(item => item.Id == taskListId);
        Lists.RemoveAll(item => item.Id == taskListId);
        if (isDeleted)
        {
            Tasks.RemoveAll(task => task.TaskListId == taskListId);
            return Task.CompletedTask;
        }

        var copy = RequestEntityCloner.TaskList(list);
        copy.ListDeltaLink ??= stored?.ListDeltaLink;
        copy.TaskDeltaLink ??= stored?.TaskDeltaLink;
        copy.PendingMutation = TaskPendingMutation.None;
        Lists.Add(copy);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Group mutations are accepted and ignored, since no groups are stored.
    /// </summary>
    public Task CompleteTaskListGroupMutationAsync(Guid groupId, AccountTaskListGroup group, bool isDeleted) => Task.CompletedTask;

    public Task CompleteTaskListPlacementMutationAsync(Guid taskListId, AccountTaskList list) => CompleteListMutationAsync(taskListId, list);

    /// <summary>
    /// Replaces the task by Id with a copy, or only removes it when isDeleted; originalTask and
    /// operation are not used.
    /// </summary>
    public Task CompleteTaskMutationAsync(Guid taskId, AccountTask task, bool isDeleted, AccountTask originalTask, TaskSynchronizerOperation operation)
    {
        Tasks.RemoveAll(item => item.Id == taskId);
        if (!isDeleted)
            Tasks.Add(Copy(task));
        return Task.CompletedTask;
    }

    /// <summary>
    /// The parent is found through step.TaskId, and Single throws if it is absent. DeleteStep only
    /// removes the step; other operations replace it with a copy.
    /// </summary>
    public Task CompleteStepMutationAsync(Guid stepId, AccountTaskStep step, bool completeNow, AccountTaskStep originalStep, TaskSynchronizerOperation operation)
    {
        var parent = Tasks.Single(task => task.Id == step.TaskId);
        parent.Steps.RemoveAll(item => item.Id == stepId);
        if (operation != TaskSynchronizerOperation.DeleteStep)
            parent.Steps.Add(RequestEntityCloner.TaskStep(step));
        return Task.CompletedTask;
    }

    /// <summary>
    /// A null step list becomes empty, so callers can iterate Steps without a null check.
    /// </summary>
    private static AccountTask Copy(AccountTask task)
    {
        var copy = RequestEntityCloner.Task(task);
        copy.Steps = (task.Steps ?? []).Select(RequestEntityCloner.TaskStep).ToList();
        return copy;
    }
}

/// <summary>
/// The application's store of each synchronized item's iCalendar copy, in memory; it serves the task engine
/// (ICalendarIcsFileService) and the event engine (ICalDavChangeProcessor), which also stores events here.
/// </summary>
public sealed class InMemoryIcsStore : ICalendarIcsFileService, ICalDavChangeProcessor
{
    public sealed record Entry(Guid AccountId, Guid CalendarId, Guid ItemId, string RemoteEventId, string ExactHref, string ETag, string IcsContent);

    /// <summary>
    /// Keyed by calendar item id, so each item has at most one iCalendar copy and saving again
    /// overwrites it.
    /// </summary>
    public Dictionary<Guid, Entry> Entries { get; } = [];
    /// <summary>
    /// Defaults to a calendar service of its own, which tests never see unless they replace it.
    /// </summary>
    public InMemoryCalendarService Calendar { get; set; } = new();

    /// <summary>
    /// A missing item yields a null snapshot.
    /// </summary>
    public Task<CalDavResourceSnapshot> GetCalendarItemIcsAsync(Guid accountId, Guid calendarId, Guid calendarItemId)
        => Task.FromResult(Entries.TryGetValue(calendarItemId, out var entry)
            ? new CalDavResourceSnapshot { ExactHref = entry.ExactHref, ETag = entry.ETag, IcsContent = entry.IcsContent }
            : null!);

    public Task SaveCalendarItemIcsAsync(Guid accountId, Guid calendarId, Guid calendarItemId, string remoteEventId, string exactHref, string eTag, string icsContent)
    {
        Entries[calendarItemId] = new Entry(accountId, calendarId, calendarItemId, remoteEventId, exactHref, eTag, icsContent);
        return Task.CompletedTask;
    }

    public Task DeleteCalendarItemIcsAsync(Guid accountId, Guid calendarItemId)
    {
        Entries.Remove(calendarItemId);
        return Task.CompletedTask;
    }

    public Task DeleteCalendarIcsForCalendarAsync(Guid accountId, Guid calendarId)
    {
        // ToList takes a snapshot before entries are removed from the dictionary.
        foreach (var entry in Entries.Values.Where(entry => entry.CalendarId == calendarId).ToList())
            Entries.Remove(entry.ItemId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shadows carry href, ETag and ids but no iCalendar content.
    /// </summary>
    public Task<IReadOnlyList<CalendarIcsShadow>> GetCalendarIcsShadowsAsync(Guid accountId, Guid calendarId)
        => Task.FromResult<IReadOnlyList<CalendarIcsShadow>>(Entries.Values.Where(entry => entry.CalendarId == calendarId)
            .Select(entry => new CalendarIcsShadow { CalendarItemId = entry.ItemId, RemoteEventId = entry.RemoteEventId, ExactHref = entry.ExactHref, ETag = entry.ETag })
            .ToList());

    /// <summary>
    /// Stores the incoming item object itself, not a copy. An item already stored under the same
    /// calendar and remote event id lends its Id, so an event arriving with Id Y over a stored one
    /// with Id X replaces X and keeps X.
    /// </summary>
    public Task ManageCalendarEventAsync(CalDavCalendarEvent calendarEvent, AccountCalendar calendar, MailAccount account)
    {
        var stored = Calendar.Items.FirstOrDefault(item => item.CalendarId == calendar.Id && item.RemoteEventId == calendarEvent.RemoteEventId);
        var item = calendarEvent.Item;
        item.CalendarId = calendar.Id;
        item.Id = stored?.Id ?? item.Id;
        Calendar.Items.RemoveAll(existing => existing.Id == item.Id);
        Calendar.Items.Add(item);
        Calendar.Attendees[item.Id] = calendarEvent.Attendees;
        return Task.CompletedTask;
    }

    public Task DeleteCalendarItemAsync(Guid calendarItemId)
    {
        Calendar.Items.RemoveAll(item => item.Id == calendarItemId);
        Entries.Remove(calendarItemId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Mappings are never stored, so lookups always answer null and upserts are discarded.
    /// </summary>
    public Task<MailInvitationCalendarMapping> GetMailInvitationCalendarMappingAsync(Guid accountId, string mailCopyId) => Task.FromResult<MailInvitationCalendarMapping>(null!);

    public Task UpsertMailInvitationCalendarMappingAsync(MailInvitationCalendarMapping mapping) => Task.CompletedTask;
}

/// <summary>
/// The application's local calendar store, in memory.
/// </summary>
public sealed class InMemoryCalendarService : ICalendarService
{
    public List<AccountCalendar> Calendars { get; } = [];
    public List<CalendarItem> Items { get; } = [];
    public Dictionary<Guid, List<CalendarEventAttendee>> Attendees { get; } = [];
    public List<CalendarAttachment> Attachments { get; } = [];
    public Dictionary<Guid, List<Reminder>> Reminders { get; } = [];

    /// <summary>
    /// Calendars match only on AccountId, so seeded calendars need that set to appear here.
    /// </summary>
    public Task<List<AccountCalendar>> GetAccountCalendarsAsync(Guid accountId) => Task.FromResult(Calendars.Where(calendar => calendar.AccountId == accountId).ToList());
    public Task<AccountCalendar> GetAccountCalendarAsync(Guid calendarId) => Task.FromResult(Calendars.FirstOrDefault(calendar => calendar.Id == calendarId)!);
    public Task<CalendarItem> GetCalendarItemAsync(Guid calendarItemId) => Task.FromResult(Items.FirstOrDefault(item => item.Id == calendarItemId)!);
    public Task<CalendarItem> GetCalendarItemAsync(Guid calendarId, string remoteEventId)
        => Task.FromResult(Items.FirstOrDefault(item => item.CalendarId == calendarId && item.RemoteEventId == remoteEventId)!);
    /// <summary>
    /// Not implemented; any caller gets NotSupportedException.
    /// </summary>
    public Task<CalendarItem> GetCalendarItemTargetAsync(CalendarItemTarget target) => throw new NotSupportedException();
    /// <summary>
    /// The period is ignored; every item of the calendar is returned.
    /// </summary>
    public Task<List<CalendarItem>> GetCalendarEventsAsync(AccountCalendar calendar, TimeRange period) => Task.FromResult(Items.Where(item => item.CalendarId == calendar.Id).ToList());
    public Task<List<CalendarItem>> GetRecurringChildrenAsync(Guid recurringParentId) => Task.FromResult(Items.Where(item => item.RecurringCalendarItemId == recurringParentId).ToList());
    /// <summary>
    /// Returns a new list each call; an item without attendees yields an empty list.
    /// </summary>
    public Task<List<CalendarEventAttendee>> GetAttendeesAsync(Guid eventTrackingId)
        => Task.FromResult(Attendees.TryGetValue(eventTrackingId, out var attendees) ? attendees.ToList() : []);
    /// <summary>
    /// Returns the stored reminder list itself, so changes by the caller reach the store.
    /// </summary>
    public Task<List<Reminder>> GetRemindersAsync(Guid calendarItemId) => Task.FromResult(Reminders.TryGetValue(calendarItemId, out var reminders) ? reminders : []);
    public Task<List<CalendarAttachment>> GetAttachmentsAsync(Guid calendarItemId) => Task.FromResult(Attachments.Where(row => row.CalendarItemId == calendarItemId).ToList());

    public Task DeleteAttachmentsAsync(Guid calendarItemId)
    {
        Attachments.RemoveAll(row => row.CalendarItemId == calendarItemId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Rows replace stored ones with the same Id, otherwise they are appended.
    /// </summary>
    public Task InsertOrReplaceAttachmentsAsync(IEnumerable<CalendarAttachment> attachments)
    {
        foreach (var row in attachments)
        {
            Attachments.RemoveAll(existing => existing.Id == row.Id);
            Attachments.Add(row);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Changes the stored row object in place, so a test holding that same object sees IsDownloaded
    /// and LocalFilePath change. An unknown id throws.
    /// </summary>
    public Task MarkAttachmentDownloadedAsync(Guid attachmentId, string localFilePath)
    {
        var row = Attachments.Single(item => item.Id == attachmentId);
        row.IsDownloaded = true;
        row.LocalFilePath = localFilePath;
        return Task.CompletedTask;
    }

    public Task SaveRemindersAsync(Guid calendarItemId, List<Reminder> reminders)
    {
        Reminders[calendarItemId] = reminders;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Replaces the item by Id and overwrites its attendee list.
    /// </summary>
    public Task UpdateCalendarItemAsync(CalendarItem calendarItem, List<CalendarEventAttendee> attendees)
    {
        Items.RemoveAll(item => item.Id == calendarItem.Id);
        Items.Add(calendarItem);
        Attendees[calendarItem.Id] = attendees;
        return Task.CompletedTask;
    }
}

/// <summary>
/// Answers every discovery with the URI given at construction, possibly null, and records each
/// address it was asked for, in order.
/// </summary>
public sealed class FixedAutoDiscovery(Uri? result) : IAutoDiscoveryService
{
    public List<string> Asked { get; } = [];

    public Task<Uri> DiscoverCalDavServiceUriAsync(string emailAddress, CancellationToken cancellationToken = default)
    {
        Asked.Add(emailAddress);
        return Task.FromResult(result!);
    }
}

/// <summary>
/// An IMAP provider module with DAV integration, as the application registers it.
/// </summary>
public sealed class DavProviderModule : IMailProviderModule
{
    public MailProviderType ProviderType => MailProviderType.IMAP4;
    public MailProviderTraits Traits { get; } = new() { SupportsDavIntegration = true };

    /// <summary>
    /// The registry's factory yields a single IMAP module that reports DAV integration support.
    /// </summary>
    public static MailProviderRegistry Registry() => new(() => [new DavProviderModule()]);
}

/// <summary>
/// Counts the requests by method, handing them on to the network. Radicale answers HTTP/1.0 and closes each
/// connection after one answer, so no pooled connection is reused.
/// </summary>
public sealed class CountingHandler() : DelegatingHandler(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.Zero })
{
    public List<(string Method, string Path)> Requests { get; } = [];

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The lock guards the list when requests are sent concurrently on the shared client.
        lock (Requests)
            Requests.Add((request.Method.Method, request.RequestUri!.AbsolutePath));
        return base.SendAsync(request, cancellationToken);
    }
}
