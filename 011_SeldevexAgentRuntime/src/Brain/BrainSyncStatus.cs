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

public enum BrainSyncProblem
{
	/// <summary>
	/// Load resets any stored problem except WrongPassword to None, so only that one survives a
	/// restart.
	/// </summary>
	None = 0,
	/// <summary>Network or server unreachable.</summary>
	Offline,

	/// <summary>The server copy exists but this device does not have its password.</summary>
	WrongPassword,

	/// <summary>The server copy is invalid or failed authentication.</summary>
	InvalidServerCopy,

	/// <summary>The Brain is past the stored-blob limit.</summary>
	TooLarge,
}
