/*
 * Method of an invitation mail: request, cancel, reply, or Other for anything else.
 */
namespace Seldevex.Core.Domain.Models.Calendar;

public enum MailInvitationMethod
{
    Request,
    Cancel,
    Reply,
    Other
}
