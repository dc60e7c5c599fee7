namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// Plain-language state for the sync section of Brain.
/// </summary>
public sealed record BrainSyncStatus(
	bool IsEnabled,
	string? LastKnownRevision,
	System.DateTimeOffset? LastSyncedUtc,
	bool Dirty,
	BrainSyncProblem Problem,
	bool HasPendingServerCopy);
