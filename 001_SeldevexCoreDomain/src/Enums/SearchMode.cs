/*
 * Search query syntax: Simple, the default, or Boolean.
 */
namespace Seldevex.Core.Domain.Enums;

public enum SearchMode
{
    Simple,
    Boolean,
}
