using System.Text.Json;

namespace Seldevex.Mail.AI.Abstractions;

public sealed record IntelligenceMailboxState(
    Guid MailboxId,
    long CurrentRevision,
    long ArtifactCount,
    long StorageSizeBytes,
    DateTimeOffset UpdatedAtUtc,
    string HeadlineLanguage = "en");

/// <summary>
/// NextAfterRevision is the revision to pass to fetch the following page.
/// </summary>
public sealed record IntelligenceArtifactPage(
    long ThroughRevision,
    IReadOnlyList<IntelligenceArtifact> Items,
    long NextAfterRevision);

public sealed record AiTokenUsage(
    long InputTokens,
    long CachedInputTokens,
    long OutputTokens,
    long ReasoningTokens = 0)
{
    /// <summary>
    /// TotalTokens sums input and output only; cached and reasoning counts are not added again, so
    /// they are treated as already inside those two.
    /// </summary>
    public long TotalTokens => InputTokens + OutputTokens;
}

public sealed record AiCost(decimal Usd)
{
    /// <summary>
    /// Rounds up to whole nano-dollars, so any nonzero fraction bills at least one: 0.0000000001
    /// USD becomes 1. Values beyond the long range throw on conversion.
    /// </summary>
    public long ToNanoUsd()
        => (long)Math.Ceiling(Usd * 1_000_000_000m);
}

public sealed record MeteredAiResult<T>(
    T Result,
    string Provider,
    string Model,
    AiTokenUsage Usage,
    string? ActualServiceTier = null,
    AiCost? Cost = null,
    string? GenerationId = null);

/// <summary>
/// The message omits the parenthesised reason when it is null, e.g. "X returned 'failed' for model
/// 'm'."
/// </summary>
public sealed class AiResponseStatusException(
    string status,
    string? incompleteReason,
    string provider,
    string model,
    AiTokenUsage usage)
    : InvalidOperationException($"{provider} returned '{status}'{(incompleteReason is null ? string.Empty : $" ({incompleteReason})")} for model '{model}'.")
{
    public string Status { get; } = status;
    public string? IncompleteReason { get; } = incompleteReason;
    public string Provider { get; } = provider;
    public string Model { get; } = model;
    public AiTokenUsage Usage { get; } = usage;

    /// <summary>
    /// True only for status "incomplete" with reason "max_output_tokens" or "max_tokens", compared
    /// case-insensitively; a null reason gives false.
    /// </summary>
    public bool IsOutputTruncated
        => Status.Equals("incomplete", StringComparison.OrdinalIgnoreCase)
           && (string.Equals(IncompleteReason, "max_output_tokens", StringComparison.OrdinalIgnoreCase)
               || string.Equals(IncompleteReason, "max_tokens", StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// Provider-neutral structured call.
/// Metadata such as prompt cache keys and service tier is optional.
/// </summary>
public sealed class MeteredAiRequest
{
    public required Guid SeldevexUserId { get; init; }
    public required Guid RequestId { get; init; }
    public required string Operation { get; init; }
    public required string Model { get; init; }
    public required IReadOnlyList<string> Inputs { get; init; }
    public int MaxOutputTokens { get; init; }
    public JsonElement? OutputSchema { get; init; }
    public string? Instructions { get; init; }
    public string? PromptCacheKey { get; init; }
    public AiServiceTierPreference ServiceTierPreference { get; init; }
    public string? ReasoningEffort { get; init; }
}
