using Seldevex.Core.Domain.Models.SemanticIndexing;

namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// Pairs the account id with a snapshot of its mail analysis job progress.
/// </summary>
public record MailIntelligenceJobChanged(
    Guid AccountId,
    MailIntelligenceJobSnapshot Snapshot) : UIMessageBase<MailIntelligenceJobChanged>;
