/*
 * Drives the agent plan executor against in-memory services and records what it hands on, so each
 * test can check step outcomes and side effects together. The constructor seeds one account with
 * an inbox, two mails, a primary calendar and two task lists. Mail and calendar work goes to
 * RecordingDelegator, editor openings go to RecordingHost, and sync requests travel through a
 * strong-reference messenger. The first test obtains its plan from an agent runtime built over the
 * same services; the others hand the executor a ResolvedPlan assembled with the Step helper. xUnit
 * creates a fresh instance per test, so the seeded data starts anew each time.
 */
using CommunityToolkit.Mvvm.Messaging;
using Seldevex.Agent.Runtime;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Messaging.Server;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Contacts;
using Seldevex.Core.Domain.Models.Folders;
using Seldevex.Core.Domain.Models.MailItem;
using Seldevex.Core.Domain.Models.Synchronization;
using Seldevex.Core.Providers;
using Seldevex.Core.Requests.Contact;
using Seldevex.Core.Requests.Folder;
using Seldevex.Core.Requests.Mail;
using Seldevex.Core.Requests.Tasks;
using Seldevex.Core.Services;
using Seldevex.Core.Services.Assistant;
using Seldevex.Services.Models.MailItem;
using Xunit;
using static Seldevex.Agent.Runtime.Plan.StepArgs;

namespace Seldevex.Core.Tests;

public class AgentPlanExecutorTests
{
    /// <summary>
    /// The single account that every in-memory service and query in this file is keyed to.
    /// </summary>
    private readonly MailAccount _account = new() { Id = Guid.NewGuid(), Address = "ann@example.com", Name = "Work", IsCalendarAccessGranted = true, IsCalendarAccessEnabled = true };
    private readonly InMemoryMailService _mail = new();
    private readonly InMemoryCalendarService _calendar = new();
    private readonly InMemoryTaskService _tasks = new();
    private readonly RecordingDelegator _delegator = new();
    private readonly RecordingHost _host = new();
    /// <summary>
    /// A strong-reference messenger keeps the handler registered in the sync test alive without any
    /// other reference to it.
    /// </summary>
    private readonly StrongReferenceMessenger _messenger = new();
    private readonly AgentPlanExecutor _executor;
    private readonly InMemoryAccountService _accounts = new();
    private readonly InMemoryFolderService _folders = new();
    /// <summary>
    /// The mail the sender step must mark read, while _fromCy comes from another address and must
    /// stay unread.
    /// </summary>
    private readonly MailCopy _fromBob;
    private readonly MailCopy _fromCy;
    private readonly AccountTaskList _list;

    public AgentPlanExecutorTests()
    {
        // The services are filled before the executor is built, and the executor reads them
        // through the same objects afterwards.
        _accounts.Accounts.Add(_account);
        var inbox = new MailItemFolder { Id = Guid.NewGuid(), MailAccountId = _account.Id, FolderName = "Inbox", RemoteFolderId = "INBOX", SpecialFolderType = SpecialFolderType.Inbox };
        _folders.Folders.Add(inbox);
        _fromBob = new MailCopy { Id = "m1", UniqueId = Guid.NewGuid(), FolderId = inbox.Id, Subject = "Invoice", FromAddress = "bob@example.com", FromName = "Bob", CreationDate = new DateTime(2030, 4, 19), AssignedAccount = _account, AssignedFolder = inbox };
        _fromCy = new MailCopy { Id = "m2", UniqueId = Guid.NewGuid(), FolderId = inbox.Id, Subject = "Lunch", FromAddress = "cy@example.com", CreationDate = new DateTime(2030, 4, 18), AssignedAccount = _account, AssignedFolder = inbox };
        _mail.Mails.AddRange([_fromBob, _fromCy]);
        _calendar.Calendars.Add(new AccountCalendar { Id = Guid.NewGuid(), AccountId = _account.Id, IsPrimary = true });
        _list = new AccountTaskList { Id = Guid.NewGuid(), MailAccountId = _account.Id, Title = "Tasks", IsDefault = true };
        // A read-only list is added ahead of the default list, so the account's first list is not
        // the expected target _list.
        _tasks.Lists.Add(new AccountTaskList { Id = Guid.NewGuid(), MailAccountId = _account.Id, Title = "Shared", IsReadOnly = true });
        _tasks.Lists.Add(_list);

        // The contact, category, mime-file and synchronization-manager dependencies are passed as
        // null; the plans below use only mail, task, calendar and sync actions. Host is set in the
        // initializer, so editor openings reach _host.
        _executor = new AgentPlanExecutor(_mail, _folders, _delegator, _calendar, _tasks, contactService: null!, mailCategoryService: null!,
            mimeFileService: null!, new FixedPreferences(), _accounts, synchronizationManager: null!, _messenger,
            new ServiceCollectionProvider(), new MailProviderRegistry(() => []))
        { Host = _host };
    }

    /// <summary>
    /// Builds a step with low risk and fixed trailing arguments; dependsOn defaults to none, so a
    /// dependency is only stated through the target.
    /// </summary>
    private static ResolvedStep Step(int n, AgentAction action, StepTarget target, StepArgs args, int? dependsOn = null)
        => new(n, action, target, args, dependsOn, null, RiskLevel.Low, false, string.Empty, null);

    [Fact]
    public async Task Runs_the_plan_the_agent_session_resolved_and_reports_each_step()
    {
        // "Mark Bob's mails read, remind me to pay the invoice on May 1st and set up a call about it on May 2nd at ten",
        // as the reading layer returns it; 011's session resolves it against the app's data.
        var runtime = new AgentRuntime(new Agent.Runtime.Tests.NoReader(), new AgentQueries(_accounts, _folders, _calendar, _tasks, _mail), new Agent.Runtime.Tests.InMemoryBrainStorage(), new Agent.Runtime.Tests.FixedClock(new DateTime(2030, 4, 20, 9, 0, 0)));
        // The runtime is initialised before a session is opened. Its clock is fixed at nine in the
        // morning a few days before the due dates, so the time references resolve against a known
        // now.
        await runtime.InitializeAsync(CancellationToken.None);
        // PreRead hands the session a finished reading: three steps whose arguments point at refs
        // r1, t2, w2, t3 and w3. Those refs supply the person, the dictated title text and the
        // times. The task's due ref is a bare date, while the event's start ref carries ten
        // o'clock.
        var request = new AgentRequest("mark Bob's mails read, remind me to pay the invoice on May 1st and set up a call about it on May 2nd at ten",
            PreRead: new AssistantReading(1, AssistantReadingKinds.Command, "en", null,
            [
                new AssistantStep(1, "MarkRead", null, null, null, false, null, [new AssistantArg("sender", "r1")], 0.9, null, "mark mails from Bob read"),
                new AssistantStep(2, "CreateTask", null, null, null, false, null, [new AssistantArg("title", "t2"), new AssistantArg("due", "w2")], 0.9, null, "pay the invoice"),
                new AssistantStep(3, "CreateEvent", null, null, null, false, null, [new AssistantArg("title", "t3"), new AssistantArg("start", "w3")], 0.9, null, "invoice call"),
            ],
            [
                new AssistantRef("r1", AssistantRefKinds.Person, AssistantRefBy.Name, "Bob", "bob"),
                new AssistantRef("t2", AssistantRefKinds.Content, AssistantRefBy.Dictated, "pay the invoice", "pay the invoice", Content: new AssistantContent("dictated", "Pay the invoice")),
                new AssistantRef("w2", AssistantRefKinds.Time, AssistantRefBy.Point, "May 1st", "may 1st", Time: new AssistantTime("2030-05-01")),
                new AssistantRef("t3", AssistantRefKinds.Content, AssistantRefBy.Dictated, "a call about it", "a call about it", Content: new AssistantContent("dictated", "Invoice call")),
                new AssistantRef("w3", AssistantRefKinds.Time, AssistantRefBy.Point, "May 2nd at ten", "may 2nd at ten", Time: new AssistantTime("2030-05-02T10:00")),
            ], null, null, 0.9));
        // The session must answer with a plan turn; any other turn type fails the IsType assertion
        // before Resolved is read.
        var plan = Assert.IsType<AgentTurn.Plan>(await runtime.OpenSession().HandleAsync(request, CancellationToken.None)).Resolved;
        var reported = new List<StepOutcome>();

        // SyncProgress reports on the calling thread, unlike Progress<T>, which posts to a
        // captured context or the thread pool. This way reported is already complete when the
        // assertions run.
        var outcome = await _executor.ExecuteAsync(plan, new SyncProgress<StepOutcome>(reported.Add), CancellationToken.None);

        Assert.Equal(plan.Id, outcome.PlanId);
        Assert.Equal([StepStatus.Done, StepStatus.Done, StepStatus.Done], outcome.Steps.Select(step => step.Status));
        // Every outcome is reported, in the same order as the returned steps.
        Assert.Equal(outcome.Steps, reported);

        // Only the mail from the matching sender is passed to the mark-read operation. The
        // delegator stub sets IsRead on exactly what it receives, which is why the other mail
        // stays unread.
        var markRead = Assert.Single(_delegator.MailOperations);
        Assert.Equal(MailOperation.MarkAsRead, markRead.Action);
        Assert.Same(_fromBob, Assert.Single(markRead.MailItems));
        Assert.True(_fromBob.IsRead);
        Assert.False(_fromCy.IsRead);

        // The task goes to the default list _list and not to the read-only list seeded first. It
        // carries the dictated title, and the date-only due ref becomes midnight of that day.
        var created = Assert.Single(_delegator.Queued.OfType<TaskActionRequest>());
        Assert.Equal((TaskSynchronizerOperation.CreateTask, _list.Id, "Pay the invoice", new DateTime(2030, 5, 1)),
            (created.Operation, created.Task.TaskListId, created.Task.Title, created.Task.DueDate));
        // The task step records the created task as its single touched item, keyed by kind,
        // account id and the task's id as text.
        Assert.Equal(new ItemRef(ItemKind.Task, _account.Id, created.Task.Id.ToString()), Assert.Single(outcome.Steps[1].Touched));

        // The event step opens one editor through the host, prefilled with the dictated title and
        // the ten o'clock start; the end only has to fall after the start.
        var editor = Assert.Single(_host.OpenedEditors);
        Assert.Equal(("Invoice call", new DateTime(2030, 5, 2, 10, 0, 0)), (editor.Title, editor.StartDate));
        Assert.True(editor.EndDate > editor.StartDate);
    }

    [Fact]
    public async Task A_step_after_a_failed_one_is_skipped_and_a_cancelled_run_stops()
    {
        // The steps are listed with the higher number first, and step 2 takes its items from step
        // 1's output. The outcome lists the steps by number.
        var plan = new ResolvedPlan(Guid.NewGuid(),
        [
            Step(2, AgentAction.MarkRead, new StepTarget.FromStep(1, "items"), NoArgs.Instance),
            Step(1, AgentAction.CreateTask, StepTarget.None.Instance, new TaskArgs(null, "  ", null, false, false, null!)),
        ], "Add a task and mark it read", 1, false);

        // With no progress given, the outcomes are only returned.
        var outcome = await _executor.ExecuteAsync(plan, null, CancellationToken.None);

        // The blank title makes step 1 fail, so step 2 has no input and is skipped, and no request
        // is queued.
        Assert.Equal([(1, StepStatus.Failed), (2, StepStatus.Skipped)], outcome.Steps.Select(step => (step.N, step.Status)));
        Assert.Empty(_delegator.Queued);

        // With a token that is already cancelled, the first step is Cancelled and the one
        // depending on it is Skipped. The same plan object can run again after the failed run.
        var cancelled = await _executor.ExecuteAsync(plan, null, new CancellationToken(canceled: true));
        Assert.Equal([StepStatus.Cancelled, StepStatus.Skipped], cancelled.Steps.Select(step => step.Status));
    }

    [Fact]
    public async Task Syncing_an_account_asks_for_its_mail()
    {
        var sent = new List<MailSynchronizationOptions>();
        // Registered on this test instance, the handler collects the options of each sync request
        // sent through the messenger given to the executor.
        _messenger.Register<NewMailSynchronizationRequested>(this, (_, message) => sent.Add(message.Options));
        // SystemArgs names the account to sync; the step has no target.
        var plan = new ResolvedPlan(Guid.NewGuid(), [Step(1, AgentAction.SyncMail, StepTarget.None.Instance, new SystemArgs(_account.Id))], "Sync my work mail", 1, false);

        var outcome = await _executor.ExecuteAsync(plan, null, CancellationToken.None);

        Assert.Equal(StepStatus.Done, Assert.Single(outcome.Steps).Status);
        var options = Assert.Single(sent);
        // The sync request targets that account with a full folder sync.
        Assert.Equal((_account.Id, MailSynchronizationType.FullFolders), (options.AccountId, options.Type));
    }

    [Fact]
    public async Task Moving_an_event_keeps_its_length_and_hands_on_the_old_state_unchanged()
    {
        // A 45-minute event, from 10:00 to 10:45, stored in the primary calendar's items.
        var item = new CalendarItem { Id = Guid.NewGuid(), CalendarId = _calendar.Calendars[0].Id, Title = "Review", StartDate = new DateTime(2030, 5, 2, 10, 0, 0), EndDate = new DateTime(2030, 5, 2, 10, 45, 0) };
        _calendar.Items.Add(item);
        // A shift of 90 minutes moves the event to 11:30 to 12:15, keeping its 45 minutes.
        var plan = new ResolvedPlan(Guid.NewGuid(),
            [Step(1, AgentAction.UpdateEvent, new StepTarget.EventItems([new ItemRef(ItemKind.Event, _account.Id, item.Id.ToString())]), new EventChangeArgs(ShiftMinutes: 90))],
            "Push the review back by an hour and a half", 1, false);

        var outcome = await _executor.ExecuteAsync(plan, null, CancellationToken.None);

        Assert.Equal(StepStatus.Done, Assert.Single(outcome.Steps).Status);
        var update = Assert.Single(_delegator.CalendarOperations);
        Assert.Equal(CalendarSynchronizerOperation.UpdateEvent, update.Operation);
        Assert.Equal((new DateTime(2030, 5, 2, 11, 30, 0), new DateTime(2030, 5, 2, 12, 15, 0)), (update.CalendarItem.LocalStartDate, update.CalendarItem.LocalEndDate));
        // The original item handed with the update keeps the 10:00 start, so it holds the state
        // from before the shift.
        Assert.Equal(new DateTime(2030, 5, 2, 10, 0, 0), update.OriginalItem.StartDate);
    }

    /// <summary>
    /// Calls the callback directly inside Report, on whichever thread reports.
    /// </summary>
    private sealed class SyncProgress<T>(Action<T> report) : IProgress<T>
    {
        public void Report(T value) => report(value);
    }

    /// <summary>
    /// Resolves no service: every type asked for gets null.
    /// </summary>
    private sealed class ServiceCollectionProvider : IServiceProvider
    {
        public object GetService(Type serviceType) => null!;
    }

    /// <summary>
    /// Records each editor the executor asks to open; the other navigation calls complete at once
    /// and do nothing.
    /// </summary>
    private sealed class RecordingHost : IAgentPlanHost
    {
        public List<CalendarEventComposeNavigationArgs> OpenedEditors { get; } = [];

        public Task OpenEventEditorAsync(CalendarEventComposeNavigationArgs args)
        {
            OpenedEditors.Add(args);
            return Task.CompletedTask;
        }

        public Task OpenMailAsync(MailCopy mail) => Task.CompletedTask;
        public Task OpenSearchAsync(MailAccount account, IReadOnlyList<IMailItemFolder> folders, MailSearchCriteria criteria) => Task.CompletedTask;
        public Task OpenEventAsync(CalendarItem calendarItem) => Task.CompletedTask;
        public Task OpenDraftAsync(MailAccount account, MailCopy draft) => Task.CompletedTask;
        public Task OpenMailRuleAsync(Guid accountId, Guid ruleId) => Task.CompletedTask;
        public Task OpenViewAsync(AgentView view, Guid? accountId) => Task.CompletedTask;
    }

    /// <summary>
    /// Applies mail actions to the stored copies and keeps every queued request, as the app's delegator hands them on.
    /// </summary>
    private sealed class RecordingDelegator : ISeldevexRequestDelegator
    {
        /// <summary>
        /// Every mail operation received, in arrival order, with its items still referencing the
        /// stored copies.
        /// </summary>
        public List<MailOperationPreperationRequest> MailOperations { get; } = [];
        public List<Seldevex.Core.Domain.Interfaces.IRequestBase> Queued { get; } = [];

        /// <summary>
        /// Records the request and sets IsRead on each of its items: true for MarkAsRead, and false
        /// for any other mail action. It always reports success.
        /// </summary>
        public Task<SeldevexRequestDelegationResult> ExecuteWithResultAsync(MailOperationPreperationRequest request)
        {
            MailOperations.Add(request);
            foreach (var mail in request.MailItems)
                mail.IsRead = request.Action == MailOperation.MarkAsRead;
            return Task.FromResult(SeldevexRequestDelegationResult.Success);
        }

        /// <summary>
        /// Keeps every queued request without running it, whatever account id comes with them.
        /// </summary>
        public Task ExecuteAsync(Guid accountId, IEnumerable<Seldevex.Core.Domain.Interfaces.IRequestBase> requests)
        {
            Queued.AddRange(requests);
            return Task.CompletedTask;
        }

        public List<CalendarOperationPreparationRequest> CalendarOperations { get; } = [];

        /// <summary>
        /// Calendar requests are only recorded and reported as successful; the item itself is not
        /// changed.
        /// </summary>
        public Task<SeldevexRequestDelegationResult> ExecuteAsync(CalendarOperationPreparationRequest request)
        {
            CalendarOperations.Add(request);
            return Task.FromResult(SeldevexRequestDelegationResult.Success);
        }
        /// <summary>
        /// The remaining request kinds succeed or complete without any effect.
        /// </summary>
        public Task<SeldevexRequestDelegationResult> ExecuteAsync(FolderOperationPreperationRequest request) => Task.FromResult(SeldevexRequestDelegationResult.Success);
        public Task<SeldevexRequestDelegationResult> ExecuteAsync(ContactOperationPreparationRequest request) => Task.FromResult(SeldevexRequestDelegationResult.Success);
        public Task ExecuteAsync(IEnumerable<ContactOperationPreparationRequest> requests) => Task.CompletedTask;
        public Task ExecuteAsync(DraftPreparationRequest request) => Task.CompletedTask;
        public Task ExecuteAsync(SendDraftPreparationRequest request) => Task.CompletedTask;
        public Task ExecuteLocalAsync(ApplicationLocalContactRequest request) => Task.CompletedTask;
    }
}

/// <summary>
/// Holds task lists and tasks in plain lists. Lookups filter by id, account or list and return the
/// default when nothing matches. The view argument is ignored.
/// </summary>
internal sealed class InMemoryTaskService : ITaskService, ITaskQueryService
{
    public List<AccountTaskList> Lists { get; } = [];
    public List<AccountTask> Tasks { get; } = [];

    /// <summary>
    /// ToList returns a new list on each call, so callers can change the result without touching
    /// Lists.
    /// </summary>
    public Task<List<AccountTaskList>> GetTaskListsAsync() => Task.FromResult(Lists.ToList());
    public Task<List<AccountTaskList>> GetTaskListsAsync(Guid accountId) => Task.FromResult(Lists.Where(l => l.MailAccountId == accountId).ToList());
    public Task<AccountTaskList> GetTaskListAsync(Guid taskListId) => Task.FromResult(Lists.FirstOrDefault(l => l.Id == taskListId));
    public Task<List<AccountTask>> GetTasksAsync(Guid accountId) => Task.FromResult(Tasks.Where(t => t.MailAccountId == accountId).ToList());
    public Task<AccountTask> GetTaskAsync(Guid taskId) => Task.FromResult(Tasks.FirstOrDefault(t => t.Id == taskId));
    public Task<List<AccountTask>> GetTasksAsync(Guid accountId, Guid listId, TaskViewKind view = TaskViewKind.AllTasks) => Task.FromResult(Tasks.Where(t => t.MailAccountId == accountId && t.TaskListId == listId).ToList());

    // The synchronizers' write-backs; the assistant never calls them.
    public Task ApplyTaskTopologyDeltaAsync(Seldevex.Core.Domain.Models.Synchronization.TaskTopologyDelta delta) => throw new NotSupportedException();
    public Task ApplyTaskHierarchyDeltaAsync(Seldevex.Core.Domain.Models.Synchronization.TaskHierarchyDelta delta) => throw new NotSupportedException();
    public Task ApplyRemoteTaskListMetadataAsync(Guid taskListId, Guid? groupId, string colorHex) => throw new NotSupportedException();
    public Task CommitTaskListDeltaLinkAsync(Guid taskListId, string deltaLink) => throw new NotSupportedException();
    public Task UpsertRemoteTaskListAsync(AccountTaskList list) => throw new NotSupportedException();
    public Task CompleteListMutationAsync(Guid taskListId, AccountTaskList list, bool isDeleted = false) => throw new NotSupportedException();
    public Task CompleteTaskListGroupMutationAsync(Guid groupId, AccountTaskListGroup group, bool isDeleted) => throw new NotSupportedException();
    public Task CompleteTaskListPlacementMutationAsync(Guid taskListId, AccountTaskList list) => throw new NotSupportedException();
    public Task CompleteTaskMutationAsync(Guid taskId, AccountTask task, bool isDeleted, AccountTask originalTask, TaskSynchronizerOperation operation) => throw new NotSupportedException();
    public Task CompleteStepMutationAsync(Guid stepId, AccountTaskStep step, bool completeNow, AccountTaskStep originalStep, TaskSynchronizerOperation operation) => throw new NotSupportedException();
}

/// <summary>
/// Holds folders in a plain list. Each lookup filters by id, account or special type, the first
/// match wins, and the cancellation token is ignored.
/// </summary>
internal sealed class InMemoryFolderService : IFolderService
{
    public List<MailItemFolder> Folders { get; } = [];

    public Task<MailItemFolder> GetFolderAsync(Guid folderId) => Task.FromResult(Folders.FirstOrDefault(f => f.Id == folderId));
    public Task<List<MailItemFolder>> GetFoldersAsync(Guid accountId) => Task.FromResult(Folders.Where(f => f.MailAccountId == accountId).ToList());
    public Task<List<MailItemFolder>> GetFoldersByIdsAsync(IReadOnlyList<Guid> folderIds, CancellationToken cancellationToken) => Task.FromResult(Folders.Where(f => folderIds.Contains(f.Id)).ToList());
    public Task<MailItemFolder> GetSpecialFolderByAccountIdAsync(Guid accountId, SpecialFolderType type) => Task.FromResult(Folders.FirstOrDefault(f => f.MailAccountId == accountId && f.SpecialFolderType == type));
}
