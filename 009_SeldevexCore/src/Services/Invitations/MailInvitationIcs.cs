/*
 * Answers an invitation in iCalendar text. CreateReply loads the invitation through
 * MailInvitationReader and writes one REPLY event per component of the UID, each naming only the
 * answering attendee. CreateAnsweredCopy merges the invitation's components for the UID, or one
 * occurrence of it, over the stored calendar. It drops the components they replace, adds missing
 * time zones and sets the user's own PARTSTAT. Both find the user by address or CalDavUserIdentity
 * through IsAnswering. Both throw FormatException when the invitation can't be read or holds no
 * component with the UID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using Seldevex.Core.Domain.Enums;
using Seldevex.Services;

namespace Seldevex.Core.Services;

/// <summary>
/// Writes the iCalendar text of an answered invitation: the iTIP REPLY sent to the organizer and the copy kept in
/// the user's own calendar.
/// </summary>
public static class MailInvitationIcs
{
    private const string ProductId = "-//Seldevex Mail//Calendar//EN";

    /// <summary>
    /// An iTIP REPLY (RFC 5546) for the events of <paramref name="uid"/> in the invitation, naming only the answering
    /// attendee with the new PARTSTAT.
    /// </summary>
    public static string CreateReply(string invitationIcs, string uid, CalDavUserIdentity identity, string address, string name, AttendeeStatus response, string comment)
    {
        var source = MailInvitationReader.Load(invitationIcs) ?? throw new FormatException("The invitation could not be read.");
        var reply = new Calendar { ProductId = ProductId, Method = "REPLY" };

        // Time zones are copied so TZID references in DTSTART and DTEND still resolve in the
        // reply.
        foreach (var timeZone in source.TimeZones)
            reply.TimeZones.Add(timeZone);

        foreach (var original in EventsOf(source, uid))
        {
            // SEQUENCE is carried over, so the reply is tied to the version of the event being
            // answered; DTSTAMP is the time of answering.
            var answer = new CalendarEvent
            {
                Uid = original.Uid,
                DtStamp = CalDateTime.UtcNow,
                Sequence = original.Sequence,
                Summary = original.Summary,
                DtStart = original.DtStart,
                Organizer = original.Organizer
            };

            if (original.DtEnd is not null)
                answer.DtEnd = original.DtEnd;

            if (original.RecurrenceId is not null)
                answer.RecurrenceId = original.RecurrenceId;

            // The user's existing entry supplies only the Role and the fallback name; when none
            // matches, both stay null.
            var attendee = original.Attendees.FirstOrDefault(candidate => IsAnswering(candidate, identity, address));
            answer.Attendees.Add(new Attendee("mailto:" + MailInvitationReader.ToAddress(address))
            {
                CommonName = string.IsNullOrWhiteSpace(name) ? attendee?.CommonName : name,
                Role = attendee?.Role,
                ParticipationStatus = ToPartStat(response)
            });

            if (!string.IsNullOrWhiteSpace(comment))
                answer.AddProperty("COMMENT", comment.Trim());

            reply.Events.Add(answer);
        }

        // An empty reply means no component had the UID after trimming, compared case-sensitively.
        if (reply.Events.Count == 0)
            throw new FormatException("The invitation holds no event " + uid + ".");

        return new CalendarSerializer().SerializeToString(reply);
    }

    /// <summary>
    /// The calendar resource to store after answering: the invitation's events of <paramref name="uid"/> (only the
    /// occurrence <paramref name="recurrenceId"/> when one is named) merged over the stored copy, with the user's
    /// PARTSTAT set to <paramref name="response"/> and no iTIP METHOD.
    /// </summary>
    public static string CreateAnsweredCopy(string storedIcs, string invitationIcs, string uid, string recurrenceId, CalDavUserIdentity identity, string address, string name, AttendeeStatus response)
    {
        var invitation = MailInvitationReader.Load(invitationIcs) ?? throw new FormatException("The invitation could not be read.");
        // A missing or unreadable stored resource yields null, and the answered copy then starts
        // from an empty calendar.
        var stored = MailInvitationReader.Load(storedIcs);
        var copy = stored ?? new Calendar { ProductId = ProductId };
        // The stored resource is a calendar object, not an iTIP message, so any METHOD is removed.
        copy.Method = null;

        // Occurrences match by their formatted RECURRENCE-ID, e.g. "20250102T090000Z"; an empty
        // recurrenceId takes every component of the UID, master and overrides alike.
        var incoming = EventsOf(invitation, uid)
            .Where(calendarEvent => string.IsNullOrEmpty(recurrenceId)
                                    || MailInvitationReader.FormatRecurrenceId(calendarEvent.RecurrenceId) == recurrenceId)
            .ToList();

        if (incoming.Count == 0)
            throw new FormatException("The invitation holds no event " + uid + ".");

        // A new version of the whole event replaces every stored component of the UID; an occurrence replaces only itself.
        var replaced = EventsOf(copy, uid)
            .Where(calendarEvent => string.IsNullOrEmpty(recurrenceId)
                                    || MailInvitationReader.FormatRecurrenceId(calendarEvent.RecurrenceId) == recurrenceId)
            .ToList();

        foreach (var old in replaced)
            copy.Events.Remove(old);

        // A zone is added only when its TZID is not already present, which keeps VTIMEZONE entries
        // unique.
        foreach (var timeZone in invitation.TimeZones.Where(zone => copy.TimeZones.All(existing => existing.TzId != zone.TzId)))
            copy.TimeZones.Add(timeZone);

        foreach (var calendarEvent in incoming)
        {
            // The invitation's components are changed in place and then added to the copy.
            SetOwnStatus(calendarEvent, identity, address, name, response);
            copy.Events.Add(calendarEvent);
        }

        return new CalendarSerializer().SerializeToString(copy);
    }

    /// <summary>
    /// With no matching attendee, the user is appended as REQ-PARTICIPANT. Otherwise every matching
    /// entry gets the new PARTSTAT and RSVP false, so no further answer is asked for.
    /// </summary>
    private static void SetOwnStatus(CalendarEvent calendarEvent, CalDavUserIdentity identity, string address, string name, AttendeeStatus response)
    {
        var own = calendarEvent.Attendees.Where(attendee => IsAnswering(attendee, identity, address)).ToList();

        if (own.Count == 0)
        {
            calendarEvent.Attendees.Add(new Attendee("mailto:" + MailInvitationReader.ToAddress(address))
            {
                CommonName = name,
                Role = "REQ-PARTICIPANT",
                ParticipationStatus = ToPartStat(response)
            });
            return;
        }

        foreach (var attendee in own)
        {
            attendee.ParticipationStatus = ToPartStat(response);
            attendee.Rsvp = false;
        }
    }

    private static bool IsAnswering(Attendee attendee, CalDavUserIdentity identity, string address)
    {
        var email = MailInvitationReader.ToAddress(attendee.Value);
        // With a null identity, only the address comparison counts; it ignores case and the
        // mailto: prefix.
        return MailInvitationReader.IsSameAddress(email, address) || identity?.IsUser(email) == true;
    }

    /// <summary>
    /// UIDs compare trimmed and ordinal; a null uid matches only components that have no UID.
    /// </summary>
    private static List<CalendarEvent> EventsOf(Calendar calendar, string uid)
        => calendar.Events.Where(calendarEvent => string.Equals(calendarEvent.Uid?.Trim(), uid?.Trim(), StringComparison.Ordinal)).ToList();

    /// <summary>
    /// Any other status, such as NotResponded, is written as NEEDS-ACTION.
    /// </summary>
    private static string ToPartStat(AttendeeStatus response) => response switch
    {
        AttendeeStatus.Accepted => "ACCEPTED",
        AttendeeStatus.Tentative => "TENTATIVE",
        AttendeeStatus.Declined => "DECLINED",
        _ => "NEEDS-ACTION"
    };
}
