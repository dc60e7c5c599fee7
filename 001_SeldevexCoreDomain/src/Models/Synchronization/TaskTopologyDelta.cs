using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Synchronization;

/// <summary>
/// The task lists a server holds for one account and source.
/// </summary>
public class TaskTopologyDelta
{
    public Guid MailAccountId { get; set; }
    public TaskSourceKind SourceKind { get; set; }
    public List<AccountTaskList> Lists { get; set; } = [];

    /// <summary>
    /// Stored lists of the account and source that Lists does not name are removed.
    /// </summary>
    public bool ReconcileLists { get; set; }
}
