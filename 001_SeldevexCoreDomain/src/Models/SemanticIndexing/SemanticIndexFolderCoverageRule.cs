/*
 * A class for a semantic index folder coverage rule; no members.
 */
namespace Seldevex.Core.Domain.Models.SemanticIndexing;

public class SemanticIndexFolderCoverageRule
{
}
