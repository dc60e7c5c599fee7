/*
 * Broad class of a synchronizer error; Unknown is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum SynchronizerErrorCategory
{
    Unknown,
    Network,
    TransientServer,
    RateLimited,
    PermissionDenied,
    Conflict,
}
