/*
 * Range presets for semantic indexing, from OnlyNew through Everything, plus Custom.
 */
namespace Seldevex.Core.Domain.Models.SemanticIndexing;

public enum SemanticIndexRangePreset
{
    OnlyNew,
    OneWeek,
    OneMonth,
    ThreeMonths,
    SixMonths,
    OneYear,
    Everything,
    Custom
}
