using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Tasks;

/// <summary>
/// The per-list slice of the task list sync contract: placement, display metadata and sort settings, keyed
/// on <see cref="ListRemoteId"/>.
/// </summary>
public sealed class TaskListPlacementDelta
{
    /// <summary>
    /// The key that identifies which list the rest of the delta applies to.
    /// </summary>
    public string ListRemoteId { get; init; }
    public string GroupRemoteId { get; init; }
    public string RemoteVersion { get; init; }
    public string RemoteOrder { get; init; }
    public string ColorHex { get; init; }
    /// <summary>
    /// Nullable, so a delta can leave each sort or display setting without a value.
    /// </summary>
    public TaskSortKind? SortKind { get; init; }
    public bool? SortAscending { get; init; }
    public bool? ShowCompletedTasks { get; init; }
}
