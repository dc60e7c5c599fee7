using System;
using System.Collections.Generic;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.Contracts.Intelligence;

/// <summary>
/// Classification output for one message; Hints are action kinds only, while enrichment carries
/// full actions.
/// </summary>
public sealed record MailClassificationArtifactDto
(
    MailArtifactIdentityDto Identity,
    IReadOnlyList<MailSmartLabel> Labels,
    MailPriority Priority,
    bool IncludeInBriefing,
    IReadOnlyList<SmartActionKind> Hints,
    DateTimeOffset CompletedUtc
);

/// <summary>
/// Enrichment output for one message: a headline, a summary and suggested actions.
/// </summary>
public sealed record MailEnrichmentArtifactDto
(
    MailArtifactIdentityDto Identity,
    string Headline,
    string Summary,
    IReadOnlyList<MailSmartAction> Actions,
    DateTimeOffset CompletedUtc
);

public sealed record MailIntelligenceFailureDto
(
    MailArtifactIdentityDto Identity,
    string Stage,
    string ErrorCode
);

/// <summary>
/// A single result page; Items and Failures are listed apart, so a message on this page shows up in
/// one or the other. PageIndex and PageCount place it within a numbered run of pages.
/// </summary>
public sealed record ClassificationResultPageDto
(
    int FormatVersion,
    int PageIndex,
    int PageCount,
    IReadOnlyList<MailClassificationArtifactDto> Items,
    IReadOnlyList<MailIntelligenceFailureDto> Failures,
    string Digest
);

public sealed record EnrichmentResultPageDto
(
    int FormatVersion,
    int PageIndex,
    int PageCount,
    IReadOnlyList<MailEnrichmentArtifactDto> Items,
    IReadOnlyList<MailIntelligenceFailureDto> Failures,
    string Digest
);
