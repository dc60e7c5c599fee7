/*
 * Chooses whether semantic indexing covers a date range or a latest count.
 */
namespace Seldevex.Core.Domain.Models.SemanticIndexing;

public enum SemanticIndexCoverageMode
{
    DateRange,
    LatestCount
}
