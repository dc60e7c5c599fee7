using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Agent.Runtime.Ports;

/// <summary>
/// Read-only view of the data domain, shaped for resolution rather than for execution.
/// </summary>
public interface IAgentDomainQueries
{
    /// <summary>
    /// Accounts come first; the other per-account lookups take one of their ids.
    /// </summary>
    Task<IReadOnlyList<MailAccount>> GetAccountsAsync(CancellationToken ct);

    Task<IReadOnlyList<MailAccountAlias>> GetAliasesAsync(Guid accountId, CancellationToken ct);
    Task<IReadOnlyList<MailItemFolder>> GetFoldersAsync(Guid accountId, CancellationToken ct);
    Task<IReadOnlyList<AccountCalendar>> GetCalendarsAsync(Guid accountId, CancellationToken ct);
    Task<IReadOnlyList<AccountTaskList>> GetTaskListsAsync(Guid accountId, CancellationToken ct);
    Task<IReadOnlyList<MailCategory>> GetCategoriesAsync(Guid accountId, CancellationToken ct);
    Task<IReadOnlyList<ContactList>> GetContactListsAsync(CancellationToken ct);

    /// <summary>
    /// The limit caps how many matches come back.
    /// </summary>
    Task<IReadOnlyList<AgentContact>> SearchContactsAsync(string query, int limit, CancellationToken ct);

    Task<IReadOnlyList<AgentSender>> SearchSendersAsync(string query, int limit, CancellationToken ct);

    /// <summary>
    /// Returns only a count, without loading items.
    /// </summary>
    Task<int> CountMailsAsync(Guid? accountId, MailQuery query, CancellationToken ct);

    /// <summary>
    /// Results are capped by the limit.
    /// </summary>
    Task<IReadOnlyList<AgentEventSummary>> FindEventsAsync(Guid? accountId, EventQuery query, int limit, CancellationToken ct);
    Task<IReadOnlyList<AgentTaskSummary>> FindTasksAsync(Guid? accountId, TaskQuery query, int limit, CancellationToken ct);

    /// <summary>Busy intervals in <paramref name="from"/>..<paramref name="to"/>.</summary>
    Task<IReadOnlyList<AgentBusyInterval>> GetBusyIntervalsAsync(Guid? accountId, DateTime from, DateTime to, CancellationToken ct);
}
