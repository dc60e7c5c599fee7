/*
 * Whether the push relay can be used; Unavailable is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum PushRelayAvailability
{
    Unavailable,
    Available
}
