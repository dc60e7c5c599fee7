/*
 * Stands in for the host ports the runtime reads from: domain data held in plain lists, the brain
 * document and secrets held in memory, a fixed clock, a reader that never answers, and a sync
 * server holding one blob with a numbered revision. Tests fill the public lists and properties
 * directly, then pass the objects to the code under test. The transport adds two one-shot hooks so
 * a test can place a concurrent write or an in-flight edit at an exact point of the sync flow.
 */
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Tests;

/// <summary>The application's data as a host would hand it to the runtime, held in lists.</summary>
internal sealed class InMemoryQueries : IAgentDomainQueries
{
    public List<MailAccount> Accounts { get; } = [];
    public List<MailItemFolder> Folders { get; } = [];
    public List<AccountCalendar> Calendars { get; } = [];
    public List<AccountTaskList> TaskLists { get; } = [];
    public List<AgentContact> Contacts { get; } = [];
    /// <summary>Mails as (sender address, folder id).</summary>
    public List<(string From, Guid FolderId)> Mails { get; } = [];
    public List<AgentBusyInterval> Busy { get; } = [];

    /// <summary>
    /// Returns the list itself rather than a copy, so items added later are visible through a
    /// result already handed out.
    /// </summary>
    public Task<IReadOnlyList<MailAccount>> GetAccountsAsync(CancellationToken ct) => Task.FromResult<IReadOnlyList<MailAccount>>(Accounts);
    /// <summary>
    /// Only folders and calendars are filtered by account. Aliases, task lists, categories, contact
    /// lists, senders, events and tasks always come back empty.
    /// </summary>
    public Task<IReadOnlyList<MailAccountAlias>> GetAliasesAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<MailAccountAlias>>([]);
    public Task<IReadOnlyList<MailItemFolder>> GetFoldersAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<MailItemFolder>>(Folders.Where(f => f.MailAccountId == accountId).ToList());
    public Task<IReadOnlyList<AccountCalendar>> GetCalendarsAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<AccountCalendar>>(Calendars.Where(c => c.AccountId == accountId).ToList());
    public Task<IReadOnlyList<AccountTaskList>> GetTaskListsAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<AccountTaskList>>([]);
    public Task<IReadOnlyList<MailCategory>> GetCategoriesAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<MailCategory>>([]);
    public Task<IReadOnlyList<ContactList>> GetContactListsAsync(CancellationToken ct) => Task.FromResult<IReadOnlyList<ContactList>>([]);

    /// <summary>
    /// An empty query matches every contact. Otherwise the name or address must contain the query,
    /// ignoring case, and at most limit results come back in list order.
    /// </summary>
    public Task<IReadOnlyList<AgentContact>> SearchContactsAsync(string query, int limit, CancellationToken ct)
        => Task.FromResult<IReadOnlyList<AgentContact>>(Contacts
            .Where(c => query.Length == 0 || c.Name.Contains(query, StringComparison.OrdinalIgnoreCase) || c.Address.Contains(query, StringComparison.OrdinalIgnoreCase))
            .Take(limit).ToList());

    public Task<IReadOnlyList<AgentSender>> SearchSendersAsync(string query, int limit, CancellationToken ct) => Task.FromResult<IReadOnlyList<AgentSender>>([]);

    /// <summary>
    /// A mail counts when the sender filter is empty or lists its sender (ignoring case), and when
    /// the query covers all folders or names its folder. The account id is ignored, so mails of
    /// every account count.
    /// </summary>
    public Task<int> CountMailsAsync(Guid? accountId, MailQuery query, CancellationToken ct)
        => Task.FromResult(Mails.Count(m =>
            (query.SenderAddresses.Count == 0 || query.SenderAddresses.Contains(m.From, StringComparer.OrdinalIgnoreCase))
            && (query.AllFolders || query.FolderIds.Contains(m.FolderId))));

    public Task<IReadOnlyList<AgentEventSummary>> FindEventsAsync(Guid? accountId, EventQuery query, int limit, CancellationToken ct) => Task.FromResult<IReadOnlyList<AgentEventSummary>>([]);
    public Task<IReadOnlyList<AgentTaskSummary>> FindTasksAsync(Guid? accountId, TaskQuery query, int limit, CancellationToken ct) => Task.FromResult<IReadOnlyList<AgentTaskSummary>>([]);

    /// <summary>
    /// Keeps intervals that overlap the half-open window: with a from of 10:00, an interval ending
    /// exactly at 10:00 is left out, while one ending at 10:01 is kept. The account id is ignored.
    /// </summary>
    public Task<IReadOnlyList<AgentBusyInterval>> GetBusyIntervalsAsync(Guid? accountId, DateTime from, DateTime to, CancellationToken ct)
        => Task.FromResult<IReadOnlyList<AgentBusyInterval>>(Busy.Where(b => b.End > from && b.Start < to).ToList());
}

internal sealed class InMemoryBrainStorage : IAgentBrainStorage
{
    /// <summary>
    /// Null until the first write and again after DeleteAsync; the store test uses this to tell
    /// whether a flush happened.
    /// </summary>
    public byte[]? Document { get; private set; }
    public Dictionary<string, byte[]> Secrets { get; } = [];

    public Task<byte[]?> ReadAsync(CancellationToken ct) => Task.FromResult(Document);
    public Task WriteAsync(byte[] document, CancellationToken ct) { Document = document; return Task.CompletedTask; }
    public Task DeleteAsync(CancellationToken ct) { Document = null; return Task.CompletedTask; }
    /// <summary>
    /// A missing name gives null instead of throwing, and writing a name again replaces its value.
    /// </summary>
    public byte[]? ReadSecret(string name) => Secrets.TryGetValue(name, out var v) ? v : null;
    public void WriteSecret(string name, byte[] value) => Secrets[name] = value;
    public void DeleteSecret(string name) => Secrets.Remove(name);
}

/// <summary>
/// Every member is constant: LocalNow is the value passed in, and the working day runs 9:00 to
/// 17:00, matching the 9:00 starts expected by the time tests.
/// </summary>
internal sealed class FixedClock(DateTime now) : IAgentClock
{
    public DateTime LocalNow { get; } = now;
    public string TimeZoneId => "UTC";
    public DayOfWeek WeekStart => DayOfWeek.Monday;
    public TimeOnly? WorkDayStart => new(9, 0);
    public TimeOnly? WorkDayEnd => new(17, 0);
    public string UiCulture => "en-US";
    public IReadOnlyList<string> ExpectedLanguages => ["en"];
}

/// <summary>Only pre-read requests reach it in these tests; compose has no model behind it.</summary>
internal sealed class NoReader : IReadingClient
{
    public Task<AssistantReading?> ReadAsync(AssistantReadRequest request, CancellationToken ct) => Task.FromResult<AssistantReading?>(null);
    public Task<AssistantComposeResult?> ComposeAsync(AssistantComposeRequest request, CancellationToken ct) => Task.FromResult<AssistantComposeResult?>(null);
}

/// <summary>A server keeping one blob with a revision; a write naming a stale revision is refused.</summary>
internal sealed class InMemoryTransport : IBrainSyncTransport
{
    public BrainBlob? Blob { get; set; }
    public int Uploads { get; private set; }
    public int Conflicts { get; private set; }
    // Lets a test stand for another device writing between the revision check and the upload.
    public bool HideRevisionOnce { get; set; }
    // Lets a test stand for an edit made while an upload is in flight.
    public Action? OnUpload { get; set; }

    /// <summary>
    /// Returns the stored blob's revision, or null when there is no blob. With HideRevisionOnce
    /// set, it returns null once and clears the flag.
    /// </summary>
    public Task<string> GetRevisionAsync(CancellationToken ct)
    {
        if (!HideRevisionOnce) return Task.FromResult(Blob?.Revision!);
        HideRevisionOnce = false;
        return Task.FromResult<string>(null!);
    }
    public Task<BrainBlob?> DownloadAsync(CancellationToken ct) => Task.FromResult(Blob);

    public Task<string> UploadAsync(byte[] blob, string? ifMatchRevision, CancellationToken ct)
    {
        // The hook is taken and cleared before it runs, so it fires at most once, even if it
        // starts another upload.
        var onUpload = OnUpload;
        OnUpload = null;
        onUpload?.Invoke();
        // An empty server counts as revision 0. Revisions must be integer strings because the next
        // one is parsed and incremented, so writing over 2 yields 3.
        var current = Blob?.Revision ?? "0";
        // A null ifMatchRevision writes unconditionally. A mismatch instead counts a conflict and
        // throws with the server's current revision, leaving the blob unchanged.
        if (ifMatchRevision is not null && ifMatchRevision != current)
        {
            Conflicts++;
            throw new BrainSyncConflictException(current);
        }
        Uploads++;
        Blob = new BrainBlob(blob, (int.Parse(current) + 1).ToString());
        return Task.FromResult(Blob.Revision);
    }

    public Task DeleteAsync(CancellationToken ct) { Blob = null; return Task.CompletedTask; }
}
