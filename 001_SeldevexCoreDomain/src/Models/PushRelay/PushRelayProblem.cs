namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Code and Status are required; every other detail defaults to null when absent.
/// </summary>
public sealed record PushRelayProblem(
    string Code,
    int Status,
    string? Title = null,
    string? Detail = null,
    string? Reason = null,
    int? RetryAfterSeconds = null,
    Guid? SubscriptionId = null);
