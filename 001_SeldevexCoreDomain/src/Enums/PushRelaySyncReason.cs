/*
 * Two reasons for a push relay sync; MissingRelationship is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum PushRelaySyncReason
{
    MissingRelationship,
    DesignatedDeviceUnavailable
}
