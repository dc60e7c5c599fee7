/*
 * Result of handling a push relay notification; Failed is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum PushRelayNotificationOutcome
{
    Failed,
    Handled
}
