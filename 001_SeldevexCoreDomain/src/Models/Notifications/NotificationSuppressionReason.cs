/*
 * Why a notification is suppressed, with None meaning no suppression.
 */
namespace Seldevex.Core.Domain.Models.Notifications;

public enum NotificationSuppressionReason
{
    None,
    Snoozed,
    QuietHours,
    AccountDisabled,
    TypeDisabled,
    Presenting
}
