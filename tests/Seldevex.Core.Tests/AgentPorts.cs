/*
 * Implements the agent's domain query port over the same in-memory services given to the executor,
 * so the session resolves names, lists and counts against the seeded data. Accounts, aliases,
 * folders, calendars and task lists are filtered from those services. Categories, contact lists,
 * events, tasks and busy intervals always come back empty. Contact and sender searches and mail
 * counts work over the stored mails, and every cancellation token is ignored.
 */
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Core.Tests;

// 011's ports over the same in-memory services the executor is given, as the app wires them.

internal sealed class AgentQueries(InMemoryAccountService accounts, InMemoryFolderService folders, InMemoryCalendarService calendar, InMemoryTaskService tasks, InMemoryMailService mail) : IAgentDomainQueries
{
    /// <summary>
    /// Returns the account list itself rather than a filtered copy, so every seeded account is
    /// visible.
    /// </summary>
    public Task<IReadOnlyList<MailAccount>> GetAccountsAsync(CancellationToken ct) => Task.FromResult<IReadOnlyList<MailAccount>>(accounts.Accounts);
    public Task<IReadOnlyList<MailAccountAlias>> GetAliasesAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<MailAccountAlias>>(accounts.Aliases.Where(a => a.AccountId == accountId).ToList());
    public Task<IReadOnlyList<MailItemFolder>> GetFoldersAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<MailItemFolder>>(folders.Folders.Where(f => f.MailAccountId == accountId).ToList());
    public Task<IReadOnlyList<AccountCalendar>> GetCalendarsAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<AccountCalendar>>(calendar.Calendars.Where(c => c.AccountId == accountId).ToList());
    public Task<IReadOnlyList<AccountTaskList>> GetTaskListsAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<AccountTaskList>>(tasks.Lists.Where(l => l.MailAccountId == accountId).ToList());
    /// <summary>
    /// Categories and contact lists are always empty, whatever the account.
    /// </summary>
    public Task<IReadOnlyList<MailCategory>> GetCategoriesAsync(Guid accountId, CancellationToken ct) => Task.FromResult<IReadOnlyList<MailCategory>>([]);
    public Task<IReadOnlyList<ContactList>> GetContactListsAsync(CancellationToken ct) => Task.FromResult<IReadOnlyList<ContactList>>([]);

    /// <summary>
    /// Matches the query against the sender name only, ignoring case, so mails without a name never
    /// match. Each address appears once, taken from its first mail, and the limit applies after
    /// that deduplication. The contact carries the mail's account id when the mail has one.
    /// </summary>
    public Task<IReadOnlyList<AgentContact>> SearchContactsAsync(string query, int limit, CancellationToken ct)
        => Task.FromResult<IReadOnlyList<AgentContact>>(mail.Mails
            .Where(m => m.FromName?.Contains(query, StringComparison.OrdinalIgnoreCase) == true)
            .DistinctBy(m => m.FromAddress, StringComparer.OrdinalIgnoreCase)
            .Select(m => new AgentContact(null, m.FromAddress, m.FromName, true, m.AssignedAccount?.Id))
            .Take(limit).ToList());

    public Task<IReadOnlyList<AgentSender>> SearchSendersAsync(string query, int limit, CancellationToken ct)
        => Task.FromResult<IReadOnlyList<AgentSender>>(mail.Mails
            .Where(m => m.FromName?.Contains(query, StringComparison.OrdinalIgnoreCase) == true || m.FromAddress?.Contains(query, StringComparison.OrdinalIgnoreCase) == true)
            .GroupBy(m => m.FromAddress, StringComparer.OrdinalIgnoreCase)
            .Select(g => new AgentSender(g.Key, g.First().FromName, g.Key[(g.Key.IndexOf('@') + 1)..], g.Count()))
            .Take(limit).ToList());

    /// <summary>
    /// Ignores the account id. An empty sender list counts every stored mail; otherwise only mails
    /// whose sender is in the list are counted, ignoring case.
    /// </summary>
    public Task<int> CountMailsAsync(Guid? accountId, MailQuery query, CancellationToken ct)
        => Task.FromResult(mail.Mails.Count(m => query.SenderAddresses.Count == 0 || query.SenderAddresses.Contains(m.FromAddress, StringComparer.OrdinalIgnoreCase)));

    /// <summary>
    /// Events, tasks and busy intervals are always empty, whatever the query, range or limit.
    /// </summary>
    public Task<IReadOnlyList<AgentEventSummary>> FindEventsAsync(Guid? accountId, EventQuery query, int limit, CancellationToken ct) => Task.FromResult<IReadOnlyList<AgentEventSummary>>([]);
    public Task<IReadOnlyList<AgentTaskSummary>> FindTasksAsync(Guid? accountId, TaskQuery query, int limit, CancellationToken ct) => Task.FromResult<IReadOnlyList<AgentTaskSummary>>([]);
    public Task<IReadOnlyList<AgentBusyInterval>> GetBusyIntervalsAsync(Guid? accountId, DateTime from, DateTime to, CancellationToken ct) => Task.FromResult<IReadOnlyList<AgentBusyInterval>>([]);
}
