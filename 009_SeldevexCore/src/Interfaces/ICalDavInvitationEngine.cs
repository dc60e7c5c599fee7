using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Services;

namespace Seldevex.Core.Interfaces;

/// <summary>
/// The CalDAV engine's side of answering invitations: the user's identity on the server, the written copy of an
/// answered event and its undo.
/// </summary>
public interface ICalDavInvitationEngine
{
    Task<CalDavUserIdentity> GetUserIdentityAsync(MailAccount account, CancellationToken cancellationToken);

    /// <summary>
    /// Writes the resource of <paramref name="uid"/> (the existing item's, or a new one) with the content built from
    /// the stored text, returning the copy before and after the write.
    /// </summary>
    Task<(CalDavResourceSnapshot Previous, CalDavResourceSnapshot Written)> WriteInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem? existingItem, string? uid, Func<string, string> createContent, CancellationToken cancellationToken);

    Task RevertInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem? existingItem, CalDavResourceSnapshot? previous, CalDavResourceSnapshot written, string? uid, CancellationToken cancellationToken);

    Task ApplyInvitationCopyAsync(MailAccount account, Guid calendarId, CalendarItem? existingItem, CalDavResourceSnapshot written, CancellationToken cancellationToken);

    Task PersistInvitationResponseAsync(MailAccount account, CalendarItem item, CalDavUserIdentity identity, AttendeeStatus response);

    void ApplyImportedResponseStatus(CalDavCalendarEvent remoteEvent, CalDavUserIdentity identity);

    /// <summary>
    /// Deletes the event's resource on the server and the local item.
    /// </summary>
    Task DeleteEventAsync(MailAccount account, CalendarItem calendarItem, CancellationToken cancellationToken);
}
