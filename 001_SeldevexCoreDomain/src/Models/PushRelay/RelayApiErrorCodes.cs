/*
 * Upper snake case relay API error code for an unavailable relay.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class RelayApiErrorCodes
{
    public const string RelayUnavailable = "RELAY_UNAVAILABLE";
}
