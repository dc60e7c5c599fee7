using System;
using System.Collections.Generic;
using Seldevex.Core.Domain.Models.SemanticIndexing;

namespace Seldevex.Core.Domain.Models.Intelligence;

/// <summary>
/// High-level Intelligence coverage selection result.
/// </summary>
/// <param name="AccountId">Account that owns the selection.</param>
/// <param name="IncludedRemoteFolderIds">Folder ids included by the coverage rules.</param>
/// <param name="Rules">Coverage rules used for the selection.</param>
/// <param name="DefaultRule">Rule used for folders without a dedicated rule.</param>
public sealed record IntelligenceCoverageResult(
    Guid AccountId,
    IReadOnlyList<string> IncludedRemoteFolderIds,
    IReadOnlyList<SemanticIndexFolderCoverageRule> Rules,
    SemanticIndexFolderCoverageRule DefaultRule
);
