using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Accounts;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Synchronization;
using Seldevex.Core.Providers;
using Seldevex.Core.Requests;
using Seldevex.Core.Requests.Tasks;
using Seldevex.Providers.Dav.Synchronizers;
using Seldevex.Providers.Dav.Synchronizers.CalDav;
using Seldevex.Services.Interfaces;

namespace Seldevex.Example;

/// <summary>
/// 002: one task sent to a CalDAV server (a local Radicale, URL with user and password, e.g.
/// http://user:password@127.0.0.1:5232/) and read back by a full task sync.
/// </summary>
internal static class Part002
{
    public static async Task RunAsync(string? radicaleUrl)
    {
        if (string.IsNullOrWhiteSpace(radicaleUrl) || !Uri.TryCreate(radicaleUrl, UriKind.Absolute, out var url))
        {
            Console.WriteLine("002 CalDAV tasks: no Radicale URL given, skipped");
            return;
        }

        var credentials = Uri.UnescapeDataString(url.UserInfo).Split(':', 2);
        var account = new MailAccount
        {
            Id = Guid.NewGuid(),
            Name = "Radicale",
            Address = credentials[0] + "@localhost",
            ProviderType = MailProviderType.IMAP4,
            TaskIntegrationSource = AccountIntegrationSource.ProtocolBased,
            IsTaskAccessGranted = true,
            ServerInformation = new CustomServerInformation
            {
                CalDavServiceUrl = new UriBuilder(url) { UserName = "", Password = "" }.Uri.AbsoluteUri,
                CalDavUsername = credentials[0],
                CalDavPassword = credentials.Length > 1 ? credentials[1] : string.Empty
            }
        };

        var tasks = new ExampleTaskStore();
        // Radicale closes each connection after one answer, so no pooled connection is reused.
        var client = new CalDavClient(new HttpClient(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.Zero }));
        var engine = new CalDavTaskSynchronizationEngine(client, tasks, tasks, tasks, new TransientCalDavStateStore(), new DavEndpointCache(),
            new MailProviderRegistry(() => [new ImapModule()]));

        var list = new AccountTaskList { Id = Guid.NewGuid(), MailAccountId = account.Id, SourceKind = TaskSourceKind.CalDav, Title = "Seldevex example" };
        var task = new AccountTask { Id = Guid.NewGuid(), MailAccountId = account.Id, TaskListId = list.Id, SourceKind = TaskSourceKind.CalDav, Title = "Water the plants" };
        tasks.Lists.Add(list);
        tasks.Tasks.Add(task);
        await engine.ExecuteRequestsAsync(account,
        [
            new TaskActionRequest(account.Id, TaskSynchronizerOperation.CreateList, list),
            new TaskActionRequest(account.Id, TaskSynchronizerOperation.CreateTask, newTask: task)
        ]);
        var sent = tasks.Tasks.Single();
        Console.WriteLine($"002 sent task '{sent.Title}' as {sent.RemoteId} to {tasks.Lists.Single(item => item.Id == list.Id).RemoteId}");

        // A second, empty store (another device) reads it back.
        var reader = new ExampleTaskStore();
        var result = await new CalDavTaskSynchronizationEngine(client, reader, reader, reader, new TransientCalDavStateStore(), new DavEndpointCache(),
                new MailProviderRegistry(() => [new ImapModule()]))
            .SynchronizeAsync(account, new TaskSynchronizationOptions { Type = TaskSynchronizationType.Full });
        var back = reader.Tasks.Single(item => item.RemoteId == sent.RemoteId);
        Console.WriteLine($"002 full sync: {result.DownloadedEvents} resources downloaded, '{back.Title}' is in list '{reader.Lists.Single(item => item.Id == back.TaskListId).Title}'");
    }

    private sealed class ImapModule : IMailProviderModule
    {
        public MailProviderType ProviderType => MailProviderType.IMAP4;
        public MailProviderTraits Traits { get; } = new() { SupportsDavIntegration = true };
    }

    /// <summary>
    /// The application's task store, ICS copies and service discovery, in memory.
    /// </summary>
    private sealed class ExampleTaskStore : ITaskService, ICalendarIcsFileService, IAutoDiscoveryService
    {
        public List<AccountTaskList> Lists { get; } = [];
        public List<AccountTask> Tasks { get; } = [];
        private readonly Dictionary<Guid, (Guid ListId, string Uid, string Href, string ETag, string Ics)> _ics = [];

        public Task<List<AccountTaskList>> GetTaskListsAsync() => Task.FromResult(Lists.Select(RequestEntityCloner.TaskList).ToList());
        public Task<List<AccountTaskList>> GetTaskListsAsync(Guid accountId) => Task.FromResult(Lists.Where(list => list.MailAccountId == accountId).Select(RequestEntityCloner.TaskList).ToList());
        public Task<AccountTaskList> GetTaskListAsync(Guid taskListId) => Task.FromResult(Lists.Where(list => list.Id == taskListId).Select(RequestEntityCloner.TaskList).FirstOrDefault()!);
        public Task<List<AccountTask>> GetTasksAsync(Guid accountId) => Task.FromResult(Tasks.Where(task => task.MailAccountId == accountId).Select(RequestEntityCloner.Task).ToList());
        public Task<AccountTask> GetTaskAsync(Guid taskId) => Task.FromResult(Tasks.Where(task => task.Id == taskId).Select(RequestEntityCloner.Task).FirstOrDefault()!);
        public Task<List<AccountTask>> GetTasksAsync(Guid accountId, Guid listId, TaskViewKind view = TaskViewKind.AllTasks)
            => Task.FromResult(Tasks.Where(task => task.TaskListId == listId).Select(RequestEntityCloner.Task).ToList());

        public Task ApplyTaskTopologyDeltaAsync(TaskTopologyDelta delta)
        {
            foreach (var list in delta.Lists.Where(list => !Lists.Any(stored => stored.RemoteId == list.RemoteId)))
            {
                list.Id = Guid.NewGuid();
                Lists.Add(list);
            }

            return Task.CompletedTask;
        }

        public Task ApplyTaskHierarchyDeltaAsync(TaskHierarchyDelta delta)
        {
            Tasks.RemoveAll(task => task.TaskListId == delta.TaskListId && (delta.DeletedTaskRemoteIds.Contains(task.RemoteId) || delta.Tasks.Any(item => item.RemoteId == task.RemoteId)));
            Tasks.AddRange(delta.Tasks);
            Lists.Single(list => list.Id == delta.TaskListId).TaskDeltaLink = delta.TaskDeltaLink;
            return Task.CompletedTask;
        }

        public Task ApplyRemoteTaskListMetadataAsync(Guid taskListId, Guid? groupId, string colorHex) => Task.CompletedTask;

        public Task CommitTaskListDeltaLinkAsync(Guid taskListId, string deltaLink)
        {
            Lists.Single(list => list.Id == taskListId).ListDeltaLink = deltaLink;
            return Task.CompletedTask;
        }

        public Task UpsertRemoteTaskListAsync(AccountTaskList list) => CompleteListMutationAsync(list.Id, list);

        public Task CompleteListMutationAsync(Guid taskListId, AccountTaskList list, bool isDeleted = false)
        {
            Lists.RemoveAll(item => item.Id == taskListId);
            if (!isDeleted)
                Lists.Add(list);
            return Task.CompletedTask;
        }

        public Task CompleteTaskListGroupMutationAsync(Guid groupId, AccountTaskListGroup group, bool isDeleted) => Task.CompletedTask;
        public Task CompleteTaskListPlacementMutationAsync(Guid taskListId, AccountTaskList list) => Task.CompletedTask;

        public Task CompleteTaskMutationAsync(Guid taskId, AccountTask task, bool isDeleted, AccountTask originalTask, TaskSynchronizerOperation operation)
        {
            Tasks.RemoveAll(item => item.Id == taskId);
            if (!isDeleted)
                Tasks.Add(task);
            return Task.CompletedTask;
        }

        public Task CompleteStepMutationAsync(Guid stepId, AccountTaskStep step, bool completeNow, AccountTaskStep originalStep, TaskSynchronizerOperation operation) => Task.CompletedTask;

        public Task<CalDavResourceSnapshot> GetCalendarItemIcsAsync(Guid accountId, Guid calendarId, Guid calendarItemId)
            => Task.FromResult(_ics.TryGetValue(calendarItemId, out var ics) ? new CalDavResourceSnapshot { ExactHref = ics.Href, ETag = ics.ETag, IcsContent = ics.Ics } : null!);

        public Task SaveCalendarItemIcsAsync(Guid accountId, Guid calendarId, Guid calendarItemId, string remoteEventId, string exactHref, string eTag, string icsContent)
        {
            _ics[calendarItemId] = (calendarId, remoteEventId, exactHref, eTag, icsContent);
            return Task.CompletedTask;
        }

        public Task DeleteCalendarItemIcsAsync(Guid accountId, Guid calendarItemId) => Task.FromResult(_ics.Remove(calendarItemId));

        public Task DeleteCalendarIcsForCalendarAsync(Guid accountId, Guid calendarId)
        {
            foreach (var id in _ics.Where(pair => pair.Value.ListId == calendarId).Select(pair => pair.Key).ToList())
                _ics.Remove(id);
            return Task.CompletedTask;
        }

        public Task<IReadOnlyList<CalendarIcsShadow>> GetCalendarIcsShadowsAsync(Guid accountId, Guid calendarId)
            => Task.FromResult<IReadOnlyList<CalendarIcsShadow>>(_ics.Where(pair => pair.Value.ListId == calendarId)
                .Select(pair => new CalendarIcsShadow { CalendarItemId = pair.Key, RemoteEventId = pair.Value.Uid, ExactHref = pair.Value.Href, ETag = pair.Value.ETag })
                .ToList());

        public Task<Uri> DiscoverCalDavServiceUriAsync(string emailAddress, CancellationToken cancellationToken = default) => Task.FromResult<Uri>(null!);
    }
}
