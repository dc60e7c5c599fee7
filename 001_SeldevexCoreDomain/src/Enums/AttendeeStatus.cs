/*
 * An attendee's reply to an invitation; NotResponded is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum AttendeeStatus
{
    NotResponded,
    Accepted,
    Tentative,
    Declined,
}
