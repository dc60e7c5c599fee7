using CommunityToolkit.Mvvm.Messaging;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Contacts;
using Seldevex.Core.Domain.Models.Folders;
using Seldevex.Core.Domain.Models.MailItem;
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
    private readonly MailAccount _account = new() { Id = Guid.NewGuid(), Address = "ann@example.com", Name = "Work", IsCalendarAccessGranted = true, IsCalendarAccessEnabled = true };
    private readonly InMemoryMailService _mail = new();
    private readonly InMemoryCalendarService _calendar = new();
    private readonly InMemoryTaskService _tasks = new();
    private readonly RecordingDelegator _delegator = new();
    private readonly RecordingHost _host = new();
    private readonly AgentPlanExecutor _executor;
    private readonly MailCopy _unread;
    private readonly AccountTaskList _list;

    public AgentPlanExecutorTests()
    {
        var accounts = new InMemoryAccountService();
        accounts.Accounts.Add(_account);
        _unread = new MailCopy { Id = "m1", UniqueId = Guid.NewGuid(), Subject = "Invoice", AssignedAccount = _account };
        _mail.Mails.Add(_unread);
        _calendar.Calendars.Add(new AccountCalendar { Id = Guid.NewGuid(), AccountId = _account.Id, IsPrimary = true });
        _list = new AccountTaskList { Id = Guid.NewGuid(), MailAccountId = _account.Id, Title = "Tasks", IsDefault = true };
        _tasks.Lists.Add(new AccountTaskList { Id = Guid.NewGuid(), MailAccountId = _account.Id, Title = "Shared", IsReadOnly = true });
        _tasks.Lists.Add(_list);

        _executor = new AgentPlanExecutor(_mail, folderService: null!, _delegator, _calendar, _tasks, contactService: null!, mailCategoryService: null!,
            mimeFileService: null!, new FixedPreferences(), accounts, synchronizationManager: null!, new StrongReferenceMessenger(),
            new ServiceCollectionProvider(), new MailProviderRegistry(() => []))
        { Host = _host };
    }

    private static ResolvedStep Step(int n, AgentAction action, StepTarget target, StepArgs args, int? dependsOn = null)
        => new(n, action, target, args, dependsOn, null, RiskLevel.Low, false, string.Empty, null);

    [Fact]
    public async Task Runs_each_step_of_a_resolved_plan_and_reports_its_outcome()
    {
        // What 011's session resolves for "mark the invoice read, remind me to pay it, and set up a call about it".
        var plan = new ResolvedPlan(Guid.NewGuid(),
        [
            Step(1, AgentAction.MarkRead, new StepTarget.MailItems([new ItemRef(ItemKind.Mail, _account.Id, _unread.UniqueId.ToString())]), NoArgs.Instance),
            Step(2, AgentAction.CreateTask, StepTarget.None.Instance, new TaskArgs(null, " Pay the invoice ", new DateTime(2030, 5, 1, 15, 0, 0), true, false, null!)),
            Step(3, AgentAction.CreateEvent, StepTarget.None.Instance,
                new StepArgs.EventArgs(null, "Invoice call", new DateTime(2030, 5, 2, 10, 0, 0), null, false, [new Recipient("bob@example.com", "Bob")], null!, "Agenda", null!, null!, [])),
        ], "Mark read, add a task and an event", 1, false);
        var reported = new List<StepOutcome>();

        var outcome = await _executor.ExecuteAsync(plan, new SyncProgress<StepOutcome>(reported.Add), CancellationToken.None);

        Assert.Equal(plan.Id, outcome.PlanId);
        Assert.Equal([StepStatus.Done, StepStatus.Done, StepStatus.Done], outcome.Steps.Select(step => step.Status));
        Assert.Equal(outcome.Steps, reported);

        var markRead = Assert.Single(_delegator.MailOperations);
        Assert.Equal(MailOperation.MarkAsRead, markRead.Action);
        Assert.Same(_unread, Assert.Single(markRead.MailItems));

        var created = Assert.Single(_delegator.Queued.OfType<TaskActionRequest>());
        Assert.Equal((TaskSynchronizerOperation.CreateTask, _list.Id, "Pay the invoice", new DateTime(2030, 5, 1), true),
            (created.Operation, created.Task.TaskListId, created.Task.Title, created.Task.DueDate, created.Task.IsImportant));
        Assert.Equal(new ItemRef(ItemKind.Task, _account.Id, created.Task.Id.ToString()), Assert.Single(outcome.Steps[1].Touched));

        var editor = Assert.Single(_host.OpenedEditors);
        Assert.Equal(("Invoice call", new DateTime(2030, 5, 2, 10, 0, 0), new DateTime(2030, 5, 2, 11, 0, 0), "Agenda"), (editor.Title, editor.StartDate, editor.EndDate, editor.NotesHtml));
        Assert.Equal(new CalendarEventAttendeeDraft("Bob", "bob@example.com"), Assert.Single(editor.Attendees));
    }

    [Fact]
    public async Task A_step_after_a_failed_one_is_skipped_and_a_cancelled_run_stops()
    {
        var plan = new ResolvedPlan(Guid.NewGuid(),
        [
            Step(2, AgentAction.MarkRead, new StepTarget.FromStep(1, "items"), NoArgs.Instance),
            Step(1, AgentAction.CreateTask, StepTarget.None.Instance, new TaskArgs(null, "  ", null, false, false, null!)),
        ], "Add a task and mark it read", 1, false);

        var outcome = await _executor.ExecuteAsync(plan, null, CancellationToken.None);

        Assert.Equal([(1, StepStatus.Failed), (2, StepStatus.Skipped)], outcome.Steps.Select(step => (step.N, step.Status)));
        Assert.Empty(_delegator.Queued);

        var cancelled = await _executor.ExecuteAsync(plan, null, new CancellationToken(canceled: true));
        Assert.Equal([StepStatus.Cancelled, StepStatus.Skipped], cancelled.Steps.Select(step => step.Status));
    }

    private sealed class SyncProgress<T>(Action<T> report) : IProgress<T>
    {
        public void Report(T value) => report(value);
    }

    private sealed class ServiceCollectionProvider : IServiceProvider
    {
        public object GetService(Type serviceType) => null!;
    }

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
        public List<MailOperationPreperationRequest> MailOperations { get; } = [];
        public List<Seldevex.Core.Domain.Interfaces.IRequestBase> Queued { get; } = [];

        public Task<SeldevexRequestDelegationResult> ExecuteWithResultAsync(MailOperationPreperationRequest request)
        {
            MailOperations.Add(request);
            foreach (var mail in request.MailItems)
                mail.IsRead = request.Action == MailOperation.MarkAsRead;
            return Task.FromResult(SeldevexRequestDelegationResult.Success);
        }

        public Task ExecuteAsync(Guid accountId, IEnumerable<Seldevex.Core.Domain.Interfaces.IRequestBase> requests)
        {
            Queued.AddRange(requests);
            return Task.CompletedTask;
        }

        public Task<SeldevexRequestDelegationResult> ExecuteAsync(CalendarOperationPreparationRequest request) => Task.FromResult(SeldevexRequestDelegationResult.Success);
        public Task<SeldevexRequestDelegationResult> ExecuteAsync(FolderOperationPreperationRequest request) => Task.FromResult(SeldevexRequestDelegationResult.Success);
        public Task<SeldevexRequestDelegationResult> ExecuteAsync(ContactOperationPreparationRequest request) => Task.FromResult(SeldevexRequestDelegationResult.Success);
        public Task ExecuteAsync(IEnumerable<ContactOperationPreparationRequest> requests) => Task.CompletedTask;
        public Task ExecuteAsync(DraftPreparationRequest request) => Task.CompletedTask;
        public Task ExecuteAsync(SendDraftPreparationRequest request) => Task.CompletedTask;
        public Task ExecuteLocalAsync(ApplicationLocalContactRequest request) => Task.CompletedTask;
    }
}

internal sealed class InMemoryTaskService : ITaskService, ITaskQueryService
{
    public List<AccountTaskList> Lists { get; } = [];
    public List<AccountTask> Tasks { get; } = [];

    public Task<List<AccountTaskList>> GetTaskListsAsync() => Task.FromResult(Lists.ToList());
    public Task<List<AccountTaskList>> GetTaskListsAsync(Guid accountId) => Task.FromResult(Lists.Where(l => l.MailAccountId == accountId).ToList());
    public Task<AccountTaskList> GetTaskListAsync(Guid taskListId) => Task.FromResult(Lists.FirstOrDefault(l => l.Id == taskListId));
    public Task<List<AccountTask>> GetTasksAsync(Guid accountId) => Task.FromResult(Tasks.Where(t => t.MailAccountId == accountId).ToList());
    public Task<AccountTask> GetTaskAsync(Guid taskId) => Task.FromResult(Tasks.FirstOrDefault(t => t.Id == taskId));
}
