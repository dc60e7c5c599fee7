/*
 * State of the relay socket; None, the default, means no outage.
 */
namespace Seldevex.Core.Domain.Enums;

public enum RelaySocketOutageKind
{
    None,
    ConnectionLost,
    RecoveryRequired
}
