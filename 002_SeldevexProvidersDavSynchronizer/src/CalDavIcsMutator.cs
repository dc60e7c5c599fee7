using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.Serialization;
using Seldevex.Core.Domain.Enums;
using Seldevex.Services;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

/// <summary>
/// Rewrites the account owner's part in a stored calendar object.
/// </summary>
internal static class CalDavIcsMutator
{
    /// <summary>
    /// True when the event has an ORGANIZER and it is not the account owner.
    /// </summary>
    public static bool IsOrganizedByOther(string icsContent, string remoteEventId, CalDavUserIdentity identity)
    {
        var organizer = FindEvents(Load(icsContent), remoteEventId)
            .Select(calendarEvent => calendarEvent.Organizer?.Value?.OriginalString)
            .FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
        return organizer is not null && !identity.IsUser(StripMailTo(organizer));
    }

    /// <summary>
    /// Sets PARTSTAT of the owner's ATTENDEE in the event (every instance of a series) and drops its RSVP request.
    /// </summary>
    public static string SetOwnParticipation(string icsContent, string remoteEventId, CalDavUserIdentity identity, AttendeeStatus participation)
    {
        var calendar = Load(icsContent) ?? throw new InvalidOperationException("The stored CalDAV event cannot be read.");
        var status = participation switch
        {
            AttendeeStatus.Accepted => "ACCEPTED",
            AttendeeStatus.Declined => "DECLINED",
            AttendeeStatus.Tentative => "TENTATIVE",
            _ => "NEEDS-ACTION"
        };

        foreach (var calendarEvent in FindEvents(calendar, remoteEventId))
        {
            foreach (var attendee in calendarEvent.Attendees.Where(attendee => identity.IsUser(StripMailTo(attendee.Value?.OriginalString))))
            {
                attendee.ParticipationStatus = status;
                attendee.Rsvp = false;
            }
        }

        return new CalendarSerializer().SerializeToString(calendar);
    }

    private static IEnumerable<CalendarEvent> FindEvents(Calendar calendar, string remoteEventId)
    {
        if (calendar is null)
            return [];

        var (uid, recurrenceKey) = CalDavClient.SplitRemoteEventId(remoteEventId);
        var events = calendar.Events.Where(calendarEvent => string.Equals(calendarEvent.Uid, uid, StringComparison.Ordinal)).ToList();
        if (recurrenceKey is null)
            return events;

        // An occurrence is answered in its own override when there is one, else in the series.
        var own = events.Where(calendarEvent => calendarEvent.RecurrenceId is not null
                                                && CalDavClient.FormatRecurrenceKey(calendarEvent.RecurrenceId) == recurrenceKey).ToList();
        return own.Count > 0 ? own : events;
    }

    private static string StripMailTo(string value)
        => value is null ? string.Empty
            : value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? value[7..] : value;

    private static Calendar Load(string icsContent)
    {
        if (string.IsNullOrWhiteSpace(icsContent))
            return null;

        try
        {
            return Calendar.Load(icsContent);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
