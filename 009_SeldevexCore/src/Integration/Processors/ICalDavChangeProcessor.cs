using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Core.Integration.Processors;

/// <summary>
/// Writes what a CalDAV (or local iCalendar) source says into the local calendar store, and keeps the iCalendar
/// copy of every stored item.
/// </summary>
public interface ICalDavChangeProcessor
{
    Task ManageCalendarEventAsync(CalDavCalendarEvent calendarEvent, AccountCalendar calendar, MailAccount account);

    Task DeleteCalendarItemAsync(Guid calendarItemId);

    Task<CalDavResourceSnapshot> GetCalendarItemIcsAsync(Guid accountId, Guid calendarId, Guid calendarItemId);

    Task SaveCalendarItemIcsAsync(Guid accountId, Guid calendarId, Guid calendarItemId, string remoteEventId, string exactHref, string eTag, string icsContent);

    Task<IReadOnlyList<CalendarIcsShadow>> GetCalendarIcsShadowsAsync(Guid accountId, Guid calendarId);

    Task<MailInvitationCalendarMapping> GetMailInvitationCalendarMappingAsync(Guid accountId, string mailCopyId);

    Task UpsertMailInvitationCalendarMappingAsync(MailInvitationCalendarMapping mapping);
}
