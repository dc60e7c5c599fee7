namespace Seldevex.Core.Domain.Models.Intelligence;

/// <summary>
/// Identifies the first-class intelligence extractors that participate in preparation.
/// </summary>
public enum MailIntelligenceStageKind
{
    /// <summary>
    /// Classification is zero; adding a stage means appending a value here.
    /// </summary>
    Classification,
    Enrichment
}
