/*
 * Declares how a mail's calendar invitation is handled: parsed from its MIME message, then its
 * state read, answered with an attendee status and comment, or its cancelled event removed.
 */
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Services;

namespace Seldevex.Core.Interfaces;

public interface IMailInvitationService
{
    MailInvitation Parse(MimeMessage message);

    Task<MailInvitationState> GetStateAsync(MailCopy mailCopy, MimeMessage message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Like the other async calls, it yields the invitation's resulting state.
    /// </summary>
    Task<MailInvitationState> RespondAsync(MailCopy mailCopy, MimeMessage message, AttendeeStatus response, string comment, CancellationToken cancellationToken = default);

    Task<MailInvitationState> RemoveCancelledEventAsync(MailCopy mailCopy, MimeMessage message, CancellationToken cancellationToken = default);
}
