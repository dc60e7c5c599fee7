namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Status is the only required string; NextAttemptAt and Retryable together describe when the relay
/// will retry watching.
/// </summary>
public sealed record PushRelayMonitoring(
	string? Kind,
	string Status,
	string? Reason,
	string? Message,
	bool Retryable,
	DateTimeOffset? NextAttemptAt,
	DateTimeOffset? ExpiresAt,
	int? PollIntervalSeconds,
	string? ProviderError,
	DateTimeOffset? UpdatedAt);
