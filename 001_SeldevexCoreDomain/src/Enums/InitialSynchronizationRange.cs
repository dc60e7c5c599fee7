/*
 * How far back a first sync reaches, from three months to everything.
 */
namespace Seldevex.Core.Domain.Enums;

public enum InitialSynchronizationRange
{
    ThreeMonths,
    SixMonths,
    NineMonths,
    OneYear,
    Everything,
}
