/*
 * Two choices of intelligence backend: Cloud or LocalNpu.
 */
namespace Seldevex.Core.Domain.Interfaces;

public enum IntelligenceBackendKind
{
    Cloud,
    LocalNpu
}
