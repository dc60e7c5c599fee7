using System;
using Seldevex.Core.Domain.Enums;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Services.Models.MailItem;

/// <summary>
/// One mail as Seldevex Intelligence reads it.
/// </summary>
public sealed record SeldevexIntelligenceContext(
    string Key,
    Guid AccountId,
    Guid UniqueId,
    Guid FileId,
    string MailId,
    string AccountAddress,
    MailProviderType ProviderType,
    bool IsSemanticIndexingEnabled,
    string Subject,
    string SenderName,
    DateTimeOffset ReceivedAt,
    string HtmlBody,
    MailContentProjection? ReaderProjection,
    MailContentProjection? TranslationProjection,
    string IntelligenceMetadata);
