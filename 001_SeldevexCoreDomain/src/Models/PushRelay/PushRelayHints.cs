namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Every hint is nullable; a relay may send any subset, so consumers must handle each field
/// missing.
/// </summary>
public sealed record PushRelayHints(
	string? Folder,
	long? UidValidity,
	long? UidNext,
	long? HighestModSeq,
	int? Exists,
	string? HistoryId);
