using System;
using System.Collections.Generic;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Synchronization;

/// <summary>
/// Transport liveness an account reports for itself, one row per account and transport feed.
/// </summary>
/// <param name="AccountId">Account the report belongs to.</param>
/// <param name="Kind">Which transport feed.</param>
/// <param name="Gap">Current liveness.</param>
/// <param name="SinceUtc">When the current level was established.</param>
public sealed record AccountLiveCoverage(Guid AccountId, LiveCoverageKind Kind, LiveCoverageGap Gap, DateTimeOffset SinceUtc)
{
    /// <summary>
    /// Only LiveCoverageGap.None counts as covered, and every other Gap value reports false. An
    /// account can have a coverage row and still read as uncovered. SinceUtc is not checked, so a
    /// None level set long ago still reads as covered.
    /// </summary>
    public bool IsCovered => Gap == LiveCoverageGap.None;
}

/// <summary>
/// Immutable mode + liveness result the presentation shell subscribes to.
/// </summary>
public sealed record SyncCoordinationSnapshot(
    EffectiveSyncMode Mode,
    bool IsSocketConnected,
    bool IsFlapCooldownActive,
    DateTimeOffset ChangedUtc,
    IReadOnlyDictionary<Guid, AccountLiveCoverage> Coverage)
{
    /// <summary>Initial state: the given mode, no socket, no cooldown, no coverage.</summary>
    public static SyncCoordinationSnapshot Initial(EffectiveSyncMode mode, DateTimeOffset now)
        => new(mode, false, false, now, new Dictionary<Guid, AccountLiveCoverage>());
}
