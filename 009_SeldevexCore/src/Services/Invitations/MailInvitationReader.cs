using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using MimeKit;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Services;

namespace Seldevex.Core.Services;

/// <summary>
/// Reads meeting invitations (iTIP over iMIP) out of mail and stored calendar copies.
/// </summary>
public static class MailInvitationReader
{
    /// <summary>
    /// The invitation the message carries in its text/calendar (or .ics) part; null when there is none or it can't be read.
    /// </summary>
    public static MailInvitation? Parse(MimeMessage message)
    {
        if (message is null)
            return null;

        foreach (var part in message.BodyParts.OfType<MimePart>().OrderBy(part => IsCalendarText(part) ? 0 : 1))
        {
            if (!IsCalendarText(part) && !IsIcsAttachment(part))
                continue;

            var ics = ReadText(part);
            var calendar = Load(ics);
            if (calendar is null)
                continue;

            var methodText = string.IsNullOrWhiteSpace(calendar.Method)
                ? part.ContentType.Parameters["method"]
                : calendar.Method;

            // A calendar file without an iTIP method is an export, not an invitation.
            if (string.IsNullOrWhiteSpace(methodText))
                continue;

            var events = calendar.Events.Where(calendarEvent => !string.IsNullOrWhiteSpace(calendarEvent.Uid)).ToList();
            if (events.Count == 0)
                continue;

            // The series master speaks for the whole mail; a mail that only carries an occurrence speaks for that one.
            var main = events.FirstOrDefault(calendarEvent => calendarEvent.RecurrenceId is null) ?? events[0];

            return new MailInvitation
            {
                Method = ToMethod(methodText),
                Uid = main.Uid.Trim(),
                RecurrenceId = FormatRecurrenceId(main.RecurrenceId),
                Sequence = main.Sequence,
                Summary = main.Summary ?? string.Empty,
                OrganizerEmail = ToAddress(main.Organizer?.Value),
                OrganizerName = main.Organizer?.CommonName ?? string.Empty,
                Attendees = main.Attendees.Select(attendee => new MailInvitationAttendee
                {
                    Email = ToAddress(attendee.Value),
                    Name = attendee.CommonName ?? string.Empty,
                    Status = ToStatus(attendee.ParticipationStatus)
                }).Where(attendee => attendee.Email.Length > 0).ToList(),
                Start = ToOffset(main.DtStart),
                End = ToOffset(main.DtEnd) ?? (main.DtStart is { } start && main.Duration is { } duration ? ToOffset(start.Add(duration)) : null),
                IsRecurring = main.RecurrenceRules.Count > 0 || main.RecurrenceDates.GetAllDates().Any(),
                RawIcs = ics
            };
        }

        return null;
    }

    /// <summary>
    /// The stored copy of <paramref name="uid"/> (the occurrence <paramref name="recurrenceId"/> when one is named) in a calendar resource.
    /// </summary>
    public static StoredInvitationEvent? FindStoredEvent(string ics, string uid, string recurrenceId, CalDavUserIdentity identity)
    {
        var calendar = Load(ics);
        if (calendar is null || string.IsNullOrWhiteSpace(uid))
            return null;

        var events = calendar.Events.Where(calendarEvent => string.Equals(calendarEvent.Uid?.Trim(), uid.Trim(), StringComparison.Ordinal)).ToList();
        var master = events.FirstOrDefault(calendarEvent => calendarEvent.RecurrenceId is null);
        var match = string.IsNullOrEmpty(recurrenceId)
            ? master ?? events.FirstOrDefault()
            : events.FirstOrDefault(calendarEvent => calendarEvent.RecurrenceId is not null && FormatRecurrenceId(calendarEvent.RecurrenceId) == recurrenceId);

        var source = match ?? master;
        if (source is null)
            return null;

        var own = source.Attendees.FirstOrDefault(attendee => identity?.IsUser(ToAddress(attendee.Value)) == true);

        return new StoredInvitationEvent
        {
            OrganizerEmail = ToAddress(source.Organizer?.Value),
            Sequence = match?.Sequence,
            SeriesSequence = master?.Sequence,
            OwnStatus = own is null ? null : ToStatus(own.ParticipationStatus)
        };
    }

    /// <summary>
    /// Addresses compare without their mailto: prefix, trimmed and ignoring case.
    /// </summary>
    public static bool IsSameAddress(string? left, string? right)
        => string.Equals(ToAddress(left), ToAddress(right), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True when the main event of the calendar text (the series master, else the first) carries STATUS:CANCELLED.
    /// </summary>
    public static bool IsEventCancelled(string ics)
    {
        var events = Load(ics)?.Events.Where(calendarEvent => !string.IsNullOrWhiteSpace(calendarEvent.Uid)).ToList();
        var main = events?.FirstOrDefault(calendarEvent => calendarEvent.RecurrenceId is null) ?? events?.FirstOrDefault();
        return string.Equals(main?.Status, "CANCELLED", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A request or cancellation makes the mail a calendar invitation; anything else is plain mail.
    /// </summary>
    public static MailItemType GetItemType(MimeMessage message)
        => Parse(message)?.Method is MailInvitationMethod.Request or MailInvitationMethod.Cancel
            ? MailItemType.CalendarInvitation
            : MailItemType.Mail;

    internal static Ical.Net.Calendar? Load(string? ics)
    {
        if (string.IsNullOrWhiteSpace(ics))
            return null;

        try
        {
            return Ical.Net.Calendar.Load(ics);
        }
        catch (Exception)
        {
            return null;
        }
    }

    internal static string ToAddress(Uri? value) => ToAddress(value?.OriginalString);

    internal static string ToAddress(string? value)
    {
        var address = (value ?? string.Empty).Trim();

        if (address.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            address = address["mailto:".Length..].Trim();

        return address;
    }

    internal static AttendeeStatus ToStatus(string? participationStatus) => participationStatus?.Trim().ToUpperInvariant() switch
    {
        "ACCEPTED" => AttendeeStatus.Accepted,
        "TENTATIVE" => AttendeeStatus.Tentative,
        "DECLINED" => AttendeeStatus.Declined,
        _ => AttendeeStatus.NotResponded
    };

    /// <summary>
    /// RECURRENCE-ID as text: UTC when the value has a zone ("20250102T090000Z"), floating otherwise, or a bare date.
    /// </summary>
    internal static string FormatRecurrenceId(CalDateTime? value)
    {
        if (value is null)
            return string.Empty;

        if (!value.HasTime)
            return value.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

        return value.IsFloating
            ? value.Value.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture)
            : value.AsUtc.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
    }

    private static DateTimeOffset? ToOffset(CalDateTime? value)
    {
        if (value is null)
            return null;

        if (value.IsFloating)
            return new DateTimeOffset(DateTime.SpecifyKind(value.Value, DateTimeKind.Unspecified), TimeZoneInfo.Local.GetUtcOffset(value.Value));

        return new DateTimeOffset(value.AsUtc, TimeSpan.Zero);
    }

    private static MailInvitationMethod ToMethod(string method) => method.Trim().ToUpperInvariant() switch
    {
        "REQUEST" => MailInvitationMethod.Request,
        "CANCEL" => MailInvitationMethod.Cancel,
        "REPLY" => MailInvitationMethod.Reply,
        _ => MailInvitationMethod.Other
    };

    private static bool IsCalendarText(MimePart part)
        => part.ContentType.IsMimeType("text", "calendar");

    private static bool IsIcsAttachment(MimePart part)
        => part.ContentType.IsMimeType("application", "ics")
           || string.Equals(Path.GetExtension(part.FileName ?? string.Empty), ".ics", StringComparison.OrdinalIgnoreCase);

    private static string ReadText(MimePart part)
    {
        if (part is TextPart text)
            return text.Text;

        using var stream = new MemoryStream();
        part.Content?.DecodeTo(stream);
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }
}
