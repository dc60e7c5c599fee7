/*
 * A synchronizer error is either Transient, the default, or Terminal.
 */
namespace Seldevex.Core.Domain.Enums;

public enum SynchronizerErrorSeverity
{
    Transient,
    Terminal,
}
