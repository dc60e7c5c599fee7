/*
 * Holds a total message count and a read-only list of remote message ids.
 */
namespace Seldevex.Core.Domain.Models.Intelligence;

public sealed class IntelligenceCoverageInventory
{
    public int TotalMessageCount { get; init; }
    public IReadOnlyList<string> RemoteMessageIds { get; init; }
}
