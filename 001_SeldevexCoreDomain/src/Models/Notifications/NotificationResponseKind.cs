/*
 * Kind of notification response: default, dismissal, or an action.
 */
namespace Seldevex.Core.Domain.Models.Notifications;

public enum NotificationResponseKind
{
    Default,
    Dismiss,
    Action
}
