using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// The application's store of the iCalendar text (with href and ETag) of each synchronized item.
/// </summary>
public interface ICalendarIcsFileService
{
    Task<CalDavResourceSnapshot> GetCalendarItemIcsAsync(Guid accountId, Guid calendarId, Guid calendarItemId);

    Task SaveCalendarItemIcsAsync(Guid accountId, Guid calendarId, Guid calendarItemId, string remoteEventId, string exactHref, string eTag, string icsContent);

    Task DeleteCalendarItemIcsAsync(Guid accountId, Guid calendarItemId);

    Task DeleteCalendarIcsForCalendarAsync(Guid accountId, Guid calendarId);

    Task<IReadOnlyList<CalendarIcsShadow>> GetCalendarIcsShadowsAsync(Guid accountId, Guid calendarId);
}
