/*
 * Exercises CalDavTaskSynchronizationEngine against the shared Radicale server, with lists and
 * tasks kept in in-memory services. Each test gets its own Radicale user, so it sees only the
 * collections it made. Helpers create VTODO-only collections, write and read VTODO resources
 * directly through CalDavClient, and build an engine for that user. Tests either sync from the
 * server and compare _tasks, or send request batches through ExecuteRequestsAsync and inspect the
 * server. _http lets a test check which requests were or were not sent.
 */
using Xunit;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Synchronization;
using Seldevex.Core.Requests.Tasks;
using Seldevex.Core.Synchronizers.CalDav;
using Seldevex.Providers.Dav.Synchronizers;
using Seldevex.Providers.Dav.Synchronizers.CalDav;

namespace Seldevex.Providers.Dav.Synchronizer.Tests;

[Collection(RadicaleCollection.Name)]
public sealed class TaskSynchronizationTests(RadicaleFixture radicale)
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets a new user and empty in-memory
    /// stores.
    /// </summary>
    private readonly string _user = radicale.AddUser().User;
    /// <summary>
    /// Shared by every client the Client property builds, so Requests holds the engine's calls and
    /// the helpers' alike.
    /// </summary>
    private readonly CountingHandler _http = new();
    private readonly InMemoryTaskService _tasks = new();
    private readonly InMemoryIcsStore _ics = new();

    private MailAccount Account { get; } = new()
    {
        Id = Guid.NewGuid(),
        Name = "Radicale",
        Address = "tester@example.test",
        ProviderType = MailProviderType.IMAP4,
        TaskIntegrationSource = AccountIntegrationSource.ProtocolBased,
        IsTaskAccessGranted = true
    };

    private CalDavClient Client => new(new HttpClient(_http));

    private CalDavConnectionSettings Settings => new() { ServiceUri = radicale.ServiceUri, Username = _user, Password = RadicaleFixture.Password };

    private CalDavTaskSynchronizationEngine CreateEngine()
    {
        // Set on each CreateEngine call with this test's user; the local-list test clears it
        // afterwards.
        Account.ServerInformation = new CustomServerInformation
        {
            CalDavServiceUrl = radicale.ServiceUri.AbsoluteUri,
            CalDavUsername = _user,
            CalDavPassword = RadicaleFixture.Password
        };
        // Each engine gets its own state store and endpoint cache, so nothing is shared with
        // another engine.
        return new CalDavTaskSynchronizationEngine(Client, _tasks, _ics, new FixedAutoDiscovery(null), new TransientCalDavStateStore(),
            new DavEndpointCache(), DavProviderModule.Registry());
    }

    /// <summary>
    /// Creates a collection with a random name under the user's home that accepts only VTODO. The
    /// returned collection URL is what the other helpers extend with uid + ".ics".
    /// </summary>
    private async Task<string> CreateServerListAsync(string name)
        => await Client.CreateCalendarCollectionAsync(Settings, $"/{_user}/", Guid.NewGuid().ToString("N"), name, ["VTODO"]);

    private Task PutTodoAsync(string collection, CalDavTodoContent content, string eTag = "")
        => Client.UpsertCalendarEventAsync(Settings, new CalDavCalendar { RemoteCalendarId = collection }, new CalDavWriteRequest
        {
            RemoteEventId = content.Uid,
            ExactHref = collection + content.Uid + ".ics",
            ETag = eTag,
            IcsContent = TaskIcsBuilder.BuildTodo(content, DateTime.UtcNow)
        });

    /// <summary>
    /// Returns null when the resource is gone, otherwise its only VTODO; Single throws if it holds
    /// none or several.
    /// </summary>
    private async Task<CalDavTodo?> ServerTodoAsync(string collection, string uid)
    {
        var resource = await Client.GetEventResourceAsync(Settings, collection + uid + ".ics");
        return resource.IsDeleted ? null : TaskIcsBuilder.ParseTodos(resource.IcsContent).Single();
    }

    private static TaskSynchronizationOptions Sync(TaskSynchronizationType type) => new() { Type = type };

    [Fact]
    public async Task SynchronizeAsync_brings_the_server_list_in_and_keeps_both_sides_in_step()
    {
        var collection = await CreateServerListAsync("Errands");
        await PutTodoAsync(collection, new CalDavTodoContent { Uid = "milk", Title = "Buy milk", Notes = "2 litres" });
        await PutTodoAsync(collection, new CalDavTodoContent { Uid = "bike", Title = "Fix bike" });
        await PutTodoAsync(collection, new CalDavTodoContent { Uid = "shop", Title = "Find a shop", ParentUid = "milk", IsStep = true });
        var engine = CreateEngine();

        var first = await engine.SynchronizeAsync(Account, Sync(TaskSynchronizationType.Full));

        var list = Assert.Single(_tasks.Lists, item => item.RemoteId == collection);
        Assert.Equal("Errands", list.Title);
        // All three resources count as downloaded, the step included, though only two tasks
        // result.
        Assert.Equal(3, first.DownloadedEvents);
        var milk = Assert.Single(_tasks.Tasks, task => task.RemoteId == "milk");
        Assert.Equal(("Buy milk", "2 litres"), (milk.Title, milk.Notes));
        Assert.Equal("Find a shop", Assert.Single(milk.Steps).Title);
        Assert.Contains(_tasks.Tasks, task => task.RemoteId == "bike");
        Assert.DoesNotContain(_tasks.Tasks, task => task.RemoteId == "shop");

        // A local edit and a local delete go back to the server.
        var edited = await _tasks.GetTaskAsync(milk.Id);
        edited.Title = "Buy oat milk";
        var bike = _tasks.Tasks.Single(task => task.RemoteId == "bike");
        await engine.ExecuteRequestsAsync(Account,
        [
            new TaskActionRequest(Account.Id, TaskSynchronizerOperation.UpdateTask, newTask: edited, oldTask: milk),
            new TaskActionRequest(Account.Id, TaskSynchronizerOperation.DeleteTask, newTask: bike, oldTask: bike)
        ]);

        var serverMilk = await ServerTodoAsync(collection, "milk");
        // Notes survive though only Title was changed locally.
        Assert.Equal(("Buy oat milk", "2 litres"), (serverMilk!.Summary, serverMilk.Description));
        Assert.Null(await ServerTodoAsync(collection, "bike"));

        // A change made on the server comes back on the next pass.
        var current = await Client.GetEventResourceAsync(Settings, collection + "milk.ics");
        // The ETag just read lets this write replace the version the engine left.
        await PutTodoAsync(collection, new CalDavTodoContent { Uid = "milk", Title = "Buy milk and bread", IsCompleted = true }, current.ETag);

        // An incremental pass is enough to pick up the server edit, and bike, deleted earlier,
        // does not come back.
        await engine.SynchronizeAsync(Account, Sync(TaskSynchronizationType.Incremental));

        milk = _tasks.Tasks.Single(task => task.RemoteId == "milk");
        Assert.Equal("Buy milk and bread", milk.Title);
        Assert.True(milk.IsCompleted);
        Assert.DoesNotContain(_tasks.Tasks, task => task.RemoteId == "bike");
    }

    [Fact]
    public async Task SynchronizeAsync_skips_a_collection_whose_token_did_not_change()
    {
        var collection = await CreateServerListAsync("Garden");
        await PutTodoAsync(collection, new CalDavTodoContent { Uid = "roses", Title = "Prune roses" });
        var engine = CreateEngine();
        await engine.SynchronizeAsync(Account, Sync(TaskSynchronizationType.Full));
        // Requests are compared by path, so the absolute path is taken from the collection URL.
        var path = new Uri(collection).AbsolutePath;

        // Clearing leaves only the next pass's requests to check.
        _http.Requests.Clear();
        await engine.SynchronizeAsync(Account, Sync(TaskSynchronizationType.Background));
        Assert.DoesNotContain(_http.Requests, request => request.Method == "REPORT" && request.Path == path);

        // Once the collection changes, the same kind of pass fetches it.
        await PutTodoAsync(collection, new CalDavTodoContent { Uid = "hedge", Title = "Trim hedge" });
        _http.Requests.Clear();
        await engine.SynchronizeAsync(Account, Sync(TaskSynchronizationType.Background));
        Assert.Contains(_http.Requests, request => request.Method == "REPORT" && request.Path == path);
        Assert.Contains(_tasks.Tasks, task => task.RemoteId == "hedge");
    }

    [Fact]
    public async Task ExecuteRequestsAsync_creates_updates_moves_and_deletes_lists_tasks_and_steps()
    {
        var engine = CreateEngine();
        var home = new AccountTaskList { Id = Guid.NewGuid(), MailAccountId = Account.Id, SourceKind = TaskSourceKind.CalDav, Title = "Home" };
        var work = new AccountTaskList { Id = Guid.NewGuid(), MailAccountId = Account.Id, SourceKind = TaskSourceKind.CalDav, Title = "Work" };
        _tasks.Lists.AddRange([home, work]);
        // Creating the lists gives them RemoteId values, read back from the store below.
        await engine.ExecuteRequestsAsync(Account,
        [
            new TaskActionRequest(Account.Id, TaskSynchronizerOperation.CreateList, home),
            new TaskActionRequest(Account.Id, TaskSynchronizerOperation.CreateList, work)
        ]);
        home = await _tasks.GetTaskListAsync(home.Id);
        work = await _tasks.GetTaskListAsync(work.Id);
        // Read again to serve as the edited list, with home passed as the original.
        var renamed = await _tasks.GetTaskListAsync(home.Id);
        renamed.Title = "House";
        await engine.ExecuteRequestsAsync(Account, [new TaskActionRequest(Account.Id, TaskSynchronizerOperation.UpdateList, renamed, originalList: home)]);

        // Lists the collections under the user's home to see whether the rename reached the
        // server.
        var calendars = await Client.ListCalendarsAsync(Settings, [$"/{_user}/"]);
        Assert.Equal("House", calendars.Single(calendar => calendar.RemoteCalendarId == home.RemoteId).Name);

        var task = new AccountTask { Id = Guid.NewGuid(), MailAccountId = Account.Id, TaskListId = home.Id, SourceKind = TaskSourceKind.CalDav, Title = "Paint door" };
        _tasks.Tasks.Add(task);
        await engine.ExecuteRequestsAsync(Account, [new TaskActionRequest(Account.Id, TaskSynchronizerOperation.CreateTask, newTask: task)]);
        var stored = await _tasks.GetTaskAsync(task.Id);
        var step = new AccountTaskStep { Id = Guid.NewGuid(), TaskId = task.Id, MailAccountId = Account.Id, Title = "Buy paint" };
        await engine.ExecuteRequestsAsync(Account, [new TaskStepActionRequest(stored, step, TaskSynchronizerOperation.CreateStep)]);
        // Reread to get the RemoteId the step was given on the server.
        step = (await _tasks.GetTaskAsync(task.Id)).Steps.Single();

        var serverStep = await ServerTodoAsync(home.RemoteId, step.RemoteId);
        // On the server a step is its own VTODO in the task's collection, whose parent is the
        // task's UID.
        Assert.Equal(("Buy paint", stored.RemoteId), (serverStep!.Summary, serverStep.ParentUid));

        // Cloned so step stays the original while doneStep carries the change.
        var doneStep = RequestEntityClonerStep(step);
        doneStep.IsCompleted = true;
        var edited = await _tasks.GetTaskAsync(task.Id);
        edited.Title = "Paint front door";
        await engine.ExecuteRequestsAsync(Account,
        [
            new TaskStepActionRequest(stored, doneStep, TaskSynchronizerOperation.UpdateStep, step),
            new TaskActionRequest(Account.Id, TaskSynchronizerOperation.UpdateTask, newTask: edited, oldTask: stored)
        ]);
        Assert.True((await ServerTodoAsync(home.RemoteId, step.RemoteId))!.IsCompleted);
        Assert.Equal("Paint front door", (await ServerTodoAsync(home.RemoteId, stored.RemoteId))!.Summary);

        // The task moves to the other list with its step.
        var before = await _tasks.GetTaskAsync(task.Id);
        var moved = await _tasks.GetTaskAsync(task.Id);
        moved.TaskListId = work.Id;
        // Only TaskListId differs from before, which makes this update a move.
        await engine.ExecuteRequestsAsync(Account, [new TaskActionRequest(Account.Id, TaskSynchronizerOperation.UpdateTask, newTask: moved, oldTask: before)]);

        // After the move, task and step are gone from home and present in work under the same
        // UIDs, the step still pointing at the task.
        Assert.Null(await ServerTodoAsync(home.RemoteId, stored.RemoteId));
        Assert.Null(await ServerTodoAsync(home.RemoteId, step.RemoteId));
        Assert.Equal("Paint front door", (await ServerTodoAsync(work.RemoteId, stored.RemoteId))!.Summary);
        Assert.Equal(stored.RemoteId, (await ServerTodoAsync(work.RemoteId, step.RemoteId))!.ParentUid);

        var movedStep = (await _tasks.GetTaskAsync(task.Id)).Steps.Single();
        await engine.ExecuteRequestsAsync(Account, [new TaskStepActionRequest(await _tasks.GetTaskAsync(task.Id), movedStep, TaskSynchronizerOperation.DeleteStep, movedStep)]);
        Assert.Null(await ServerTodoAsync(work.RemoteId, step.RemoteId));

        var last = await _tasks.GetTaskAsync(task.Id);
        // Task and list deletion go in one batch; afterwards no tasks remain locally, work is gone
        // from the server and home stays.
        await engine.ExecuteRequestsAsync(Account,
        [
            new TaskActionRequest(Account.Id, TaskSynchronizerOperation.DeleteTask, newTask: last, oldTask: last),
            new TaskActionRequest(Account.Id, TaskSynchronizerOperation.DeleteList, work, originalList: work)
        ]);

        Assert.Empty(_tasks.Tasks);
        calendars = await Client.ListCalendarsAsync(Settings, [$"/{_user}/"]);
        Assert.DoesNotContain(calendars, calendar => calendar.RemoteCalendarId == work.RemoteId);
        Assert.Contains(calendars, calendar => calendar.RemoteCalendarId == home.RemoteId);
    }

    [Fact]
    public async Task ExecuteRequestsAsync_reports_a_resource_the_server_finds_too_large()
    {
        var engine = CreateEngine();
        var list = new AccountTaskList { Id = Guid.NewGuid(), MailAccountId = Account.Id, SourceKind = TaskSourceKind.CalDav, Title = "Big" };
        _tasks.Lists.Add(list);
        await engine.ExecuteRequestsAsync(Account, [new TaskActionRequest(Account.Id, TaskSynchronizerOperation.CreateList, list)]);
        var task = new AccountTask
        {
            Id = Guid.NewGuid(), MailAccountId = Account.Id, TaskListId = list.Id, SourceKind = TaskSourceKind.CalDav,
            Title = "Huge", Notes = new string('x', RadicaleFixture.MaxContentLength)
        };
        _tasks.Tasks.Add(task);

        var error = await Assert.ThrowsAsync<DavRequestException>(() =>
            engine.ExecuteRequestsAsync(Account, [new TaskActionRequest(Account.Id, TaskSynchronizerOperation.CreateTask, newTask: task)]));

        Assert.Equal(413, error.StatusCode);
        Assert.Equal(Translator.DavError_ResourceTooLarge, error.Message);
        // After the refusal the task still has no RemoteId.
        Assert.Null((await _tasks.GetTaskAsync(task.Id)).RemoteId);
    }

    [Fact]
    public async Task ExecuteRequestsAsync_settles_local_list_work_without_the_server()
    {
        var engine = CreateEngine();
        // Clearing server information after building the engine shows local work needs none.
        Account.ServerInformation = null!;
        var local = new AccountTaskList { Id = Guid.NewGuid(), MailAccountId = Account.Id, SourceKind = TaskSourceKind.Local, Title = "On device" };
        var task = new AccountTask { Id = Guid.NewGuid(), MailAccountId = Account.Id, TaskListId = local.Id, SourceKind = TaskSourceKind.Local, Title = "Offline" };
        _tasks.Lists.Add(local);

        await engine.ExecuteRequestsAsync(Account, [new TaskActionRequest(Account.Id, TaskSynchronizerOperation.CreateTask, newTask: task)]);

        Assert.Equal("Offline", Assert.Single(_tasks.Tasks).Title);
        // A task in a Local list is stored and no HTTP request is sent.
        Assert.Empty(_http.Requests);
        // A task for the server is refused while the account offers no CalDAV tasks.
        var remote = new AccountTaskList { Id = Guid.NewGuid(), MailAccountId = Account.Id, SourceKind = TaskSourceKind.CalDav, Title = "Server" };
        _tasks.Lists.Add(remote);
        // A task for a CalDav list on this account makes the engine throw instead of calling the
        // server.
        await Assert.ThrowsAsync<InvalidOperationException>(() => engine.ExecuteRequestsAsync(Account,
            [new TaskActionRequest(Account.Id, TaskSynchronizerOperation.CreateTask, newTask: new AccountTask { Id = Guid.NewGuid(), TaskListId = remote.Id, Title = "x" })]));
    }

    /// <summary>
    /// Wraps RequestEntityCloner.TaskStep, used above to copy a step before editing it.
    /// </summary>
    private static AccountTaskStep RequestEntityClonerStep(AccountTaskStep step) => Seldevex.Core.Requests.RequestEntityCloner.TaskStep(step);
}
