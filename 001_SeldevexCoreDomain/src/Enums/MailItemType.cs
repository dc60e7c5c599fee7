/*
 * Kind of MailCopy: ordinary mail, the default, or a calendar invitation.
 */
namespace Seldevex.Core.Domain.Enums;

public enum MailItemType
{
    Mail,
    CalendarInvitation,
}
