using System;

namespace Seldevex.Core.Domain.Models.Intelligence;

/// <summary>
/// Folder-level message coverage and date range statistics for Intelligence coverage simulation.
/// </summary>
/// <param name="RemoteFolderId">Folder remote id.</param>
/// <param name="AvailableMessageCount">Coverage-eligible message count in the folder.</param>
/// <param name="OldestDate">Oldest message date, or null when unavailable.</param>
/// <param name="NewestDate">Newest message date, or null when unavailable.</param>
public readonly record struct IntelligenceFolderInventoryStats(
    string RemoteFolderId,
    int AvailableMessageCount,
    DateOnly? OldestDate,
    DateOnly? NewestDate);
