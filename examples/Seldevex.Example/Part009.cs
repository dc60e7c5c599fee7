/*
 * Builds a mail whose body is a single text/calendar part holding a METHOD:REQUEST event, reads
 * the invitation from it and prints its main fields. It then creates an accepted reply from Ann
 * and prints only the reply's METHOD, ATTENDEE and COMMENT lines. It also classifies three
 * activation strings. Last, it exports one task with a step to iCalendar and imports it back,
 * printing what survived the round trip.
 */
using MimeKit;
using Seldevex.Core.Activation;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Services;
using Seldevex.Services;

namespace Seldevex.Example;

/// <summary>
/// 009: reads a meeting request from a mail and prints the iTIP answer; classifies activations; moves a task
/// through the iCalendar export and back.
/// </summary>
internal static class Part009
{
    public static void Run()
    {
        // TextPart("calendar") gives the text/calendar media type, and the lines are joined with
        // CRLF, the iCalendar line ending.
        var calendarPart = new TextPart("calendar")
        {
            Text = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Example//EN\r\nMETHOD:REQUEST\r\nBEGIN:VEVENT\r\n" +
                   "UID:review-1@example.com\r\nDTSTAMP:20260101T080000Z\r\nDTSTART:20300310T090000Z\r\nDTEND:20300310T100000Z\r\n" +
                   "SUMMARY:Design review\r\nORGANIZER;CN=Bob:mailto:bob@example.com\r\n" +
                   "ATTENDEE;CN=Ann;PARTSTAT=NEEDS-ACTION:mailto:ann@example.com\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n"
        };
        var message = new MimeMessage { Subject = "Invitation: Design review", Body = calendarPart };

        // The null-forgiving operator assumes Parse finds the invitation in this message.
        var invitation = MailInvitationReader.Parse(message)!;
        Console.WriteLine($"009 invitation: {invitation.Method} \"{invitation.Summary}\" from {invitation.OrganizerEmail} at {invitation.Start:u}");

        var identity = CalDavUserIdentity.Resolve(null, "ann@example.com");
        var reply = MailInvitationIcs.CreateReply(invitation.RawIcs, invitation.Uid, identity, "ann@example.com", "Ann", AttendeeStatus.Accepted, "See you there");
        // The reply is split on CRLF, empty entries are dropped, and only lines starting with
        // METHOD, ATTENDEE or COMMENT are printed, each indented two spaces.
        Console.WriteLine("009 reply:\n  " + string.Join("\n  ", reply.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Where(line => line.StartsWith("METHOD") || line.StartsWith("ATTENDEE") || line.StartsWith("COMMENT"))));

        foreach (var activation in new[] { "mailto:ann@example.com", "webcal://example.com/team.ics", "/home/ann/party.ics" })
            Console.WriteLine($"009 activation {activation} -> {ActivationUriClassifier.Classify(activation)}");

        var transfer = new TaskTransferService();
        var task = new AccountTask { Id = Guid.NewGuid(), Title = "File taxes", DueDate = new DateTime(2030, 4, 15), Priority = TaskPriority.High, Steps = [new AccountTaskStep { Id = Guid.NewGuid(), Title = "Collect receipts" }] };
        // Single throws unless the import yields exactly one task, so the export must carry the
        // one task through.
        var back = transfer.ImportIcs(transfer.ExportIcs([task], "Personal")).Single();
        Console.WriteLine($"009 task round trip: \"{back.Title}\" due {back.DueDate:yyyy-MM-dd}, {back.Priority}, steps: {string.Join(", ", back.Steps.Select(step => step.Title))}");
    }
}
