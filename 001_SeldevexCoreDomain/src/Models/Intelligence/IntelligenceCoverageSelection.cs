using System;
using System.Collections;
using System.Collections.Generic;

namespace Seldevex.Core.Domain.Models.Intelligence;

/// <summary>
/// Immutable per-folder selection result for one coverage profile.
/// </summary>
/// <param name="RemoteFolderId">Intelligence folder id.</param>
/// <param name="AvailableMessageCount">Coverage-eligible message count in the folder.</param>
/// <param name="SelectedMessageCount">Message count selected by this profile.</param>
/// <param name="SliceStart">Inclusive newest-first slice start.</param>
/// <param name="SliceEnd">Exclusive newest-first slice end.</param>
/// <param name="ReachDate">Oldest selected date in the folder.</param>
public readonly record struct IntelligenceFolderSelectionResult(
    string RemoteFolderId,
    int AvailableMessageCount,
    int SelectedMessageCount,
    int SliceStart,
    int SliceEnd,
    DateOnly? ReachDate);

/// <summary>
/// Compact global selection state for one coverage profile.
/// </summary>
public sealed class IntelligenceCoverageSelection
{
    private readonly IntelligenceCoverageInventory _inventory;

    /// <summary>
    /// Creates a compact selection result.
    /// </summary>
    /// <param name="inventory">Inventory used to resolve selected message ids.</param>
    /// <param name="folders">Folder-level selection rows.</param>
    /// <param name="selectedByIndex">Global selected message bitset.</param>
    /// <param name="distinctSelectedCount">Distinct selected message count.</param>
    public IntelligenceCoverageSelection(
        IntelligenceCoverageInventory inventory,
        IReadOnlyList<IntelligenceFolderSelectionResult> folders,
        BitArray selectedByIndex,
        int distinctSelectedCount)
    {
        _inventory = inventory;
        Folders = folders;
        SelectedByIndex = selectedByIndex;
        // Not computed from the bitset; callers must pass exactly the number of set bits, since
        // ToRemoteMessageIds sizes its array from it.
        DistinctSelectedCount = distinctSelectedCount;
    }

    /// <summary>
    /// Folder-level selection rows.
    /// </summary>
    public IReadOnlyList<IntelligenceFolderSelectionResult> Folders { get; }

    /// <summary>
    /// Global selected bitset.
    /// </summary>
    public BitArray SelectedByIndex { get; }

    /// <summary>
    /// Distinct selected message count.
    /// </summary>
    public int DistinctSelectedCount { get; }

    /// <summary>
    /// Materializes selected remote ids only when a caller needs them.
    /// </summary>
    public string[] ToRemoteMessageIds()
    {
        // Zero selections yield an empty array, not null.
        var result = new string[DistinctSelectedCount];
        // Stops at the end of the inventory or once every selected slot is filled, whichever comes
        // first. Ids come out in inventory index order, not folder order.
        for (int index = 0, cursor = 0; index < _inventory.TotalMessageCount && cursor < result.Length; index++)
        {
            // Bit i stands for RemoteMessageIds[i], so the bitset must be at least
            // TotalMessageCount long or the indexer throws.
            if (SelectedByIndex[index])
                result[cursor++] = _inventory.RemoteMessageIds[index];
        }

        return result;
    }
}
