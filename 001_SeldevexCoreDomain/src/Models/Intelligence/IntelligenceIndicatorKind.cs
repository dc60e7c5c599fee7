namespace Seldevex.Core.Domain.Models.Intelligence;

/// <summary>
/// Marks which broad presentation family an item belongs to, independent of its semantic fact kind.
/// </summary>
public enum IntelligenceIndicatorKind
{
    Fact,
    /// <summary>
    /// Fact is zero, so an item without a set family reads as Fact.
    /// </summary>
    SmartLabel
}
