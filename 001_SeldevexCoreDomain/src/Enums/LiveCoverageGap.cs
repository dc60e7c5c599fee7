/*
 * Has one member, None, which is also its default value.
 */
namespace Seldevex.Core.Domain.Enums;

public enum LiveCoverageGap
{
    None,
}
