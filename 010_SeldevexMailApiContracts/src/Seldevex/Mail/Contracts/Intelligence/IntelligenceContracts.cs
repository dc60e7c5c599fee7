/*
 * Defines the request and response shapes for AI consent and usage quotas. Consent requests carry
 * required, length-limited fields that data annotations check. Quota buckets work out their
 * remaining count and exhausted state from their used and limit counts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Seldevex.Mail.Contracts.Intelligence;

public sealed record IntelligenceConsentDto(
    string Status,
    string CurrentPolicyVersion,
    string? AcceptedPolicyVersion,
    DateTimeOffset? AcceptedAtUtc,
    DateTimeOffset? RevokedAtUtc,
    string PrivacyPolicyUrl,
    string DataDeletionStatus);

public sealed record UpdateIntelligenceConsentRequest(
    [property: Required]
    [property: StringLength(32)]
    string PolicyVersion,
    [property: Required]
    [property: StringLength(64)]
    string Source);

public sealed record RevokeIntelligenceConsentRequest(
    [property: Required]
    [property: StringLength(64)]
    string Source);

public sealed record AiQuotaBucketDto(
    string Bucket,
    int Used,
    int Limit)
{
    /// <summary>
    /// Clamped at zero, so an overdrawn bucket with Used 12 and Limit 10 reports 0 rather than -2.
    /// </summary>
    public int Remaining => Math.Max(Limit - Used, 0);

    /// <summary>
    /// A Limit of zero marks the bucket exhausted even when nothing has been used.
    /// </summary>
    public bool IsExhausted => Used >= Limit;
}

public sealed class AiUsageStatusDto
{
    public required string EntitlementStatus { get; init; }
    public required IReadOnlyList<AiQuotaBucketDto> Buckets { get; init; }
    public DateTimeOffset? CurrentPeriodStartUtc { get; init; }
    public DateTimeOffset? ResetsAtUtc { get; init; }
    /// <summary>
    /// Set by whoever builds the object, not computed from the buckets' own IsExhausted values.
    /// </summary>
    public required bool IsExhausted { get; init; }
    public DateTimeOffset? SubscriptionRenewsAtUtc { get; init; }

    /// <summary>
    /// Uses an ordinal, case-sensitive match and returns the first bucket with that name, or null
    /// when none matches.
    /// </summary>
    public AiQuotaBucketDto? Find(string bucket)
        => Buckets.FirstOrDefault(x => string.Equals(x.Bucket, bucket, StringComparison.Ordinal));
}
