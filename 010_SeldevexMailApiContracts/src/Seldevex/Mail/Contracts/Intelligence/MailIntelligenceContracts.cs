using System;
using System.Collections.Generic;

namespace Seldevex.Mail.Contracts.Intelligence;

public sealed record MailIntelligenceJobAcceptedDto(Guid JobId, DateTimeOffset AcceptedUtc);

/// <summary>
/// Both stages share this shape, so a field added here applies to each.
/// </summary>
public sealed record MailIntelligenceStageStatusDto(
    string Status,
    int CompletedCount,
    int FailedCount,
    int PageCount,
    string ResultDigest,
    bool IsAcknowledged);

/// <summary>
/// Reordering these positional parameters still compiles when neighbouring types match, but
/// silently swaps the values callers pass.
/// </summary>
public sealed record MailIntelligenceJobDto(
    Guid JobId,
    Guid MailboxId,
    string Status,
    int MessageCount,
    MailIntelligenceStageStatusDto Classification,
    MailIntelligenceStageStatusDto Enrichment,
    DateTimeOffset CreatedUtc,
    DateTimeOffset? CompletedUtc,
    int FormatVersion,
    string? ResultKeyId,
    DateTimeOffset? ExpiresUtc,
    string? FailureCode);

/// <summary>
/// Record equality compares Jobs by reference, so two lists with the same jobs are not equal.
/// </summary>
public sealed record MailIntelligenceJobListDto(IReadOnlyList<MailIntelligenceJobDto> Jobs);

public sealed record MailArtifactIdentityDto(Guid MailboxId, string RemoteMessageId, string ContentHash);
