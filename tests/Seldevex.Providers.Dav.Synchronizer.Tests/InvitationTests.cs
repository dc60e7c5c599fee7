/*
 * Runs MailInvitationService.RespondAsync end to end against the CalDAV test server. ArrangeAsync
 * puts a meeting request from an organizer into a fresh server collection and mirrors it in the
 * in-memory stores as a last sync would. It builds the service over a real client and engine, a
 * capturing SMTP transport, and proxies for the services the tests do not exercise. One test
 * accepts and checks the server's attendee status, the REPLY mail and the local item status. The
 * other makes SMTP fail and checks that the server copy keeps NEEDS-ACTION and the local item is
 * not declined. Application builds the proxies with DispatchProxy.
 */
using System.Reflection;
using Ical.Net;
using MimeKit;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Interfaces;
using Seldevex.Core.Services;
using Seldevex.Providers.Dav.Synchronizers;
using Seldevex.Providers.Dav.Synchronizers.CalDav;
using Xunit;

namespace Seldevex.Providers.Dav.Synchronizer.Tests;

/// <summary>
/// Shares the server fixture with the other classes in this collection, which xUnit keeps from
/// running in parallel with these tests.
/// </summary>
[Collection(RadicaleCollection.Name)]
public sealed class InvitationTests(RadicaleFixture radicale)
{
    /// <summary>
    /// A format template: {0} takes an optional METHOD line placed before VEVENT, and {1} takes the
    /// UID. Lines end in "\n" and are turned into CRLF by callers, and the blank line before the
    /// closing quotes leaves END:VCALENDAR terminated.
    /// </summary>
    private const string Event = """
        BEGIN:VCALENDAR
        VERSION:2.0
        PRODID:-//Olga//EN
        {0}BEGIN:VEVENT
        UID:{1}
        SEQUENCE:0
        DTSTAMP:20250101T080000Z
        DTSTART:20300105T100000Z
        DTEND:20300105T110000Z
        SUMMARY:Design review
        ORGANIZER;CN=Olga:mailto:olga@example.test
        ATTENDEE;CN=Olga;PARTSTAT=ACCEPTED:mailto:olga@example.test
        ATTENDEE;PARTSTAT=NEEDS-ACTION;RSVP=TRUE:mailto:tester@example.test
        END:VEVENT
        END:VCALENDAR

        """;

    /// <summary>
    /// Bundles everything a test needs to act and to inspect the server, the local store and the
    /// sent mail.
    /// </summary>
    private sealed record Setup(MailInvitationService Service, CalDavClient Client, CalDavConnectionSettings Settings, string Href, string Uid,
        MailAccount Account, InMemoryCalendarService Calendars, CapturingSmtp Smtp, MimeMessage Message);

    /// <summary>
    /// A request from Olga to the account, whose event the last sync stored from Radicale.
    /// </summary>
    private async Task<Setup> ArrangeAsync(bool smtpFails)
    {
        var client = new CalDavClient(new HttpClient(new CountingHandler()));
        var settings = new CalDavConnectionSettings { ServiceUri = radicale.ServiceUri, Username = RadicaleFixture.User, Password = RadicaleFixture.Password };
        // A collection with a random name keeps each run's event apart on the shared server.
        var collection = await client.CreateCalendarCollectionAsync(settings, $"/{RadicaleFixture.User}/", Guid.NewGuid().ToString("N"), "Meetings", ["VEVENT"]);
        var uid = Guid.NewGuid().ToString("N");
        // The stored server copy has no METHOD line, while the mailed request built further down
        // carries METHOD:REQUEST.
        var serverCopy = string.Format(Event, "", uid).Replace("\n", "\r\n");
        var written = await client.UpsertCalendarEventAsync(settings, new CalDavCalendar { RemoteCalendarId = collection },
            new CalDavWriteRequest { RemoteEventId = uid, IcsContent = serverCopy });

        // The account address matches the request's NEEDS-ACTION attendee, and the server
        // information sends calendar work through CalDAV to the fixture.
        var account = new MailAccount
        {
            Id = Guid.NewGuid(),
            Address = "tester@example.test",
            SenderName = "Tess",
            ProviderType = MailProviderType.IMAP4,
            CalendarIntegrationSource = AccountIntegrationSource.ProtocolBased,
            IsCalendarAccessEnabled = true,
            IsCalendarAccessGranted = true,
            ServerInformation = new CustomServerInformation
            {
                CalendarSupportMode = ImapCalendarSupportMode.CalDav,
                OutgoingServer = "smtp.example.test",
                CalDavServiceUrl = radicale.ServiceUri.AbsoluteUri,
                CalDavUsername = RadicaleFixture.User,
                CalDavPassword = RadicaleFixture.Password
            }
        };

        var calendars = new InMemoryCalendarService();
        // Pointing the iCalendar store at this calendar service makes events the engine writes
        // land where the tests read them.
        var store = new InMemoryIcsStore { Calendar = calendars };
        var calendar = new AccountCalendar { Id = Guid.NewGuid(), AccountId = account.Id, Name = "Meetings", RemoteCalendarId = collection, IsPrimary = true };
        var item = new CalendarItem { Id = Guid.NewGuid(), CalendarId = calendar.Id, RemoteEventId = uid, Title = "Design review", OrganizerEmail = "olga@example.test" };
        calendars.Calendars.Add(calendar);
        calendars.Items.Add(item);
        // Saving the server's href and ETag with the same content makes the local copy match the
        // server, as after a sync.
        await store.SaveCalendarItemIcsAsync(account.Id, calendar.Id, item.Id, uid, written.ExactHref, written.ETag, serverCopy);

        var smtp = new CapturingSmtp(smtpFails);
        // Discovery answers null, so only the account's configured URL can reach the server.
        var engine = new CalDavSynchronizationEngine(client, store, calendars, new FixedAutoDiscovery(null), new DavEndpointCache(), DavProviderModule.Registry());
        var service = new MailInvitationService(
            Application.Of<IAccountService>(("GetAccountAsync", _ => Task.FromResult(account))),
            calendars,
            Application.Of<IMailService>(),
            store,
            engine,
            client,
            smtp,
            Application.Of<ISeldevexRequestDelegator>(),
            Application.Of<IPreferencesService>(),
            DavProviderModule.Registry(),
            Application.Of<IAppLockService>());

        var message = new MimeMessage { Subject = "Invitation: Design review" };
        message.From.Add(new MailboxAddress("Olga", "olga@example.test"));
        message.To.Add(new MailboxAddress("Tess", "tester@example.test"));
        // The request is marked twice: by the METHOD line inside the iCalendar text and by the
        // method parameter on the text/calendar content type.
        var part = new TextPart("calendar") { Text = string.Format(Event, "METHOD:REQUEST\n", uid).Replace("\n", "\r\n") };
        part.ContentType.Parameters.Add("method", "REQUEST");
        message.Body = part;
        return new Setup(service, client, settings, written.ExactHref, uid, account, calendars, smtp, message);
    }

    /// <summary>
    /// Reloads the event from the server and returns the PARTSTAT of the attendee whose URI ends
    /// with the account's address, such as "NEEDS-ACTION" before any answer.
    /// </summary>
    private static async Task<string> ServerAnswerAsync(Setup setup)
        => Calendar.Load((await setup.Client.GetEventResourceAsync(setup.Settings, setup.Href)).IcsContent)!.Events.Single()
            .Attendees.Single(attendee => attendee.Value!.OriginalString.EndsWith("tester@example.test")).ParticipationStatus;

    [Fact]
    public async Task RespondAsync_answers_a_meeting_request_through_caldav_and_smtp()
    {
        var setup = await ArrangeAsync(smtpFails: false);

        await setup.Service.RespondAsync(new MailCopy { Id = "mail-1", AssignedAccount = setup.Account }, setup.Message, AttendeeStatus.Accepted, "See you there");

        Assert.Equal("ACCEPTED", await ServerAnswerAsync(setup));
        var reply = Assert.Single(setup.Smtp.Sent);
        var replyPart = reply.BodyParts.OfType<TextPart>().Single(text => text.ContentType.IsMimeType("text", "calendar"));
        Assert.Equal("REPLY", replyPart.ContentType.Parameters["method"], ignoreCase: true);
        // Removing CRLF followed by a space unfolds long iCalendar lines, so a parameter split
        // across folded lines still matches.
        Assert.Contains("PARTSTAT=ACCEPTED", replyPart.Text.Replace("\r\n ", ""));
        // The reply must be addressed to the organizer.
        Assert.Contains(reply.To.Mailboxes, mailbox => mailbox.Address == "olga@example.test");
        Assert.Equal(CalendarItemStatus.Accepted, setup.Calendars.Items.Single(stored => stored.RemoteEventId == setup.Uid).Status);
    }

    [Fact]
    public async Task RespondAsync_puts_the_server_copy_back_when_the_reply_cannot_be_sent()
    {
        var setup = await ArrangeAsync(smtpFails: true);

        await Assert.ThrowsAsync<MailInvitationException>(() =>
            setup.Service.RespondAsync(new MailCopy { Id = "mail-1", AssignedAccount = setup.Account }, setup.Message, AttendeeStatus.Declined, null!));

        // Despite the failed send, the server must again show the attendee's original NEEDS-ACTION
        // status.
        Assert.Equal("NEEDS-ACTION", await ServerAnswerAsync(setup));
        Assert.NotEqual(CalendarItemStatus.Declined, setup.Calendars.Items.Single(stored => stored.RemoteEventId == setup.Uid).Status);
    }

    /// <summary>
    /// Collects sent messages, or throws IOException on every send when constructed to fail.
    /// </summary>
    private sealed class CapturingSmtp(bool fails) : ISmtpTransport
    {
        public List<MimeMessage> Sent { get; } = [];

        public Task SendAsync(MailAccount account, MimeMessage message, CancellationToken cancellationToken = default)
        {
            if (fails)
                throw new IOException("The SMTP server is unreachable.");
            Sent.Add(message);
            return Task.CompletedTask;
        }
    }
}

/// <summary>
/// An application service the test does not exercise: named members answer as given, the others with empty values.
/// </summary>
public class Application : DispatchProxy
{
    /// <summary>
    /// Answers are looked up by method name alone, so overloads sharing a name share one answer.
    /// </summary>
    private Dictionary<string, Func<object?[]?, object?>> _members = [];

    /// <summary>
    /// DispatchProxy.Create makes a proxy of interface T whose class derives from Application; the
    /// cast through object reaches its answer table.
    /// </summary>
    public static T Of<T>(params (string Name, Func<object?[]?, object?> Answer)[] members) where T : class
    {
        var proxy = Create<T, Application>();
        ((Application)(object)proxy)._members = members.ToDictionary(member => member.Name, member => member.Answer);
        return proxy;
    }

    /// <summary>
    /// Unanswered members fall back by return type. Task gives a completed task, Task&lt;T&gt;
    /// gives a task holding default(T), other value types give their default, and anything else,
    /// void included, gives null. For example, Task&lt;int&gt; yields a task with 0, and
    /// Task&lt;List&lt;X&gt;&gt; yields one with null.
    /// </summary>
    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        if (_members.TryGetValue(targetMethod!.Name, out var answer))
            return answer(args);

        var type = targetMethod.ReturnType;
        if (type == typeof(Task))
            return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = type.GetGenericArguments()[0];
            // Reflection builds Task.FromResult<T> because T is known only at run time.
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result)
                .Invoke(null, [result.IsValueType ? Activator.CreateInstance(result) : null]);
        }

        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
