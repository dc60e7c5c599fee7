/*
 * Runs one assistant turn through the agent runtime using in-memory adapters. A runtime is built
 * from a reading client, domain queries, brain storage and a clock, then initialized, and a
 * session is opened. The session handles a request carrying a ready-made reading for "Archive
 * everything from Anna". If the turn is a plan, its id, gloss, confirmation flag and each step are
 * printed, with mail targets shown by sender address. Any other turn is printed whole.
 */
using Seldevex.Agent.Runtime;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Example;

/// <summary>Part 011: one assistant turn, from a read request to a plan.</summary>
internal static class Part011
{
    public static async Task RunAsync()
    {
        Console.WriteLine("== 011 Seldevex.Agent.Runtime");

        // The four adapters are the runtime's only way to reach a reader, mail data, storage and
        // the time, so every result below comes from the fakes in this file.
        var runtime = new AgentRuntime(new NoReader(), new Domain(), new Storage(), new Clock());
        // Initialization is awaited before OpenSession is called.
        await runtime.InitializeAsync(CancellationToken.None);
        var session = runtime.OpenSession();

        // "Archive everything from Anna", as the reading layer would return it.
        var reading = new AssistantReading(1, AssistantReadingKinds.Command, "en", null,
            [new AssistantStep(1, "Archive", null, null, null, false, null, [new AssistantArg("sender", "r1")], 0.9, null, "archive Anna's mails")],
            [new AssistantRef("r1", AssistantRefKinds.Person, AssistantRefBy.Name, "Anna", "anna")],
            null, null, 0.9);
        // The reading has one Archive step whose sender argument names ref r1, a person ref
        // matched by name "Anna". It is handed over as PreRead rather than produced by the reading
        // client.
        var turn = await session.HandleAsync(new AgentRequest("Archive everything from Anna", PreRead: reading), CancellationToken.None);

        // Anything but a plan turn is printed with its ToString and the method returns.
        if (turn is not AgentTurn.Plan { Resolved: var plan })
        {
            Console.WriteLine("Turn: " + turn);
            return;
        }
        Console.WriteLine($"Plan {plan.Id} \"{plan.Gloss}\" confirm={plan.NeedsConfirmation}");
        foreach (var step in plan.Steps)
        {
            // Mail targets list the sender addresses of their query. Any other target falls back
            // to its ToString.
            var target = step.Target is StepTarget.Mails mails
                ? $"mails from {string.Join(", ", mails.Query.SenderAddresses)}"
                : step.Target.ToString();
            Console.WriteLine($"  {step.N}. {step.Action} {target} (about {step.EstimatedCount}, risk {step.Risk})");
        }
    }

    /// <summary>
    /// Answers null to every read and compose request.
    /// </summary>
    private sealed class NoReader : IReadingClient
    {
        public Task<AssistantReading?> ReadAsync(AssistantReadRequest request, CancellationToken ct) => Task.FromResult<AssistantReading?>(null);
        public Task<AssistantComposeResult?> ComposeAsync(AssistantComposeRequest request, CancellationToken ct) => Task.FromResult<AssistantComposeResult?>(null);
    }

    /// <summary>
    /// One account "Work" with a single inbox, no aliases, calendars, task lists, categories,
    /// senders, events, tasks or busy times. Contacts and mail counts follow the rules below.
    /// </summary>
    private sealed class Domain : IAgentDomainQueries
    {
        /// <summary>
        /// Static, so the account id stays the same for every call in the process.
        /// </summary>
        private static readonly Guid AccountId = Guid.NewGuid();

        public Task<IReadOnlyList<MailAccount>> GetAccountsAsync(CancellationToken ct)
            => Task.FromResult<IReadOnlyList<MailAccount>>([new MailAccount { Id = AccountId, Name = "Work", Address = "me@work.example" }]);
        public Task<IReadOnlyList<MailAccountAlias>> GetAliasesAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<MailAccountAlias>>([]);
        /// <summary>
        /// Each call makes an inbox with a new id.
        /// </summary>
        public Task<IReadOnlyList<MailItemFolder>> GetFoldersAsync(Guid accountId, CancellationToken ct)
            => Task.FromResult<IReadOnlyList<MailItemFolder>>([new MailItemFolder { Id = Guid.NewGuid(), MailAccountId = accountId, FolderName = "Inbox", SpecialFolderType = SpecialFolderType.Inbox }]);
        public Task<IReadOnlyList<AccountCalendar>> GetCalendarsAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<AccountCalendar>>([]);
        public Task<IReadOnlyList<AccountTaskList>> GetTaskListsAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<AccountTaskList>>([]);
        public Task<IReadOnlyList<MailCategory>> GetCategoriesAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<MailCategory>>([]);
        public Task<IReadOnlyList<ContactList>> GetContactListsAsync(CancellationToken ct) => Task.FromResult<IReadOnlyList<ContactList>>([]);
        /// <summary>
        /// The test is whether "anna" contains the query, not the reverse. "Anna" and "ann" match,
        /// "Annabel" does not, and an empty query matches too.
        /// </summary>
        public Task<IReadOnlyList<AgentContact>> SearchContactsAsync(string query, int limit, CancellationToken ct)
            => Task.FromResult<IReadOnlyList<AgentContact>>("anna".Contains(query, StringComparison.OrdinalIgnoreCase) ? [new AgentContact(null, "anna@example.com", "Anna", true)] : []);
        public Task<IReadOnlyList<AgentSender>> SearchSendersAsync(string query, int limit, CancellationToken ct) => Task.FromResult<IReadOnlyList<AgentSender>>([]);
        /// <summary>
        /// The count is 12 per sender address in the query: one sender gives 12, none gives 0.
        /// </summary>
        public Task<int> CountMailsAsync(Guid? accountId, MailQuery query, CancellationToken ct) => Task.FromResult(query.SenderAddresses.Count * 12);
        public Task<IReadOnlyList<AgentEventSummary>> FindEventsAsync(Guid? accountId, EventQuery query, int limit, CancellationToken ct) => Task.FromResult<IReadOnlyList<AgentEventSummary>>([]);
        public Task<IReadOnlyList<AgentTaskSummary>> FindTasksAsync(Guid? accountId, TaskQuery query, int limit, CancellationToken ct) => Task.FromResult<IReadOnlyList<AgentTaskSummary>>([]);
        public Task<IReadOnlyList<AgentBusyInterval>> GetBusyIntervalsAsync(Guid? accountId, DateTime from, DateTime to, CancellationToken ct) => Task.FromResult<IReadOnlyList<AgentBusyInterval>>([]);
    }

    /// <summary>
    /// Holds the brain document and named secrets in memory only, so they last as long as this
    /// object. Reading a missing secret gives null.
    /// </summary>
    private sealed class Storage : IAgentBrainStorage
    {
        private byte[]? _document;
        private readonly Dictionary<string, byte[]> _secrets = [];
        public Task<byte[]?> ReadAsync(CancellationToken ct) => Task.FromResult(_document);
        public Task WriteAsync(byte[] document, CancellationToken ct) { _document = document; return Task.CompletedTask; }
        public Task DeleteAsync(CancellationToken ct) { _document = null; return Task.CompletedTask; }
        public byte[]? ReadSecret(string name) => _secrets.GetValueOrDefault(name);
        public void WriteSecret(string name, byte[] value) => _secrets[name] = value;
        public void DeleteSecret(string name) => _secrets.Remove(name);
    }

    /// <summary>
    /// Local time and time zone come from the machine. The week starts on Monday, the work day runs
    /// from 9:00 to 17:00, and the UI culture and expected language are English.
    /// </summary>
    private sealed class Clock : IAgentClock
    {
        public DateTime LocalNow => DateTime.Now;
        public string TimeZoneId => TimeZoneInfo.Local.Id;
        public DayOfWeek WeekStart => DayOfWeek.Monday;
        public TimeOnly? WorkDayStart => new(9, 0);
        public TimeOnly? WorkDayEnd => new(17, 0);
        public string UiCulture => "en-US";
        public IReadOnlyList<string> ExpectedLanguages => ["en"];
    }
}
