/*
 * Exercises MailInvitationService over the in-memory services with two kinds of account. For the
 * local IMAP account, an answer goes out as an iTIP REPLY mail through the recording SMTP
 * transport, and the answered event is stored as an item with its iCalendar text in the change
 * processor. For the Outlook account, whose provider module answers invitations through the
 * provider, the answer goes to a request delegator and no mail is sent. Invitation builds the
 * incoming message with a chosen method, sequence and status, and each test checks the parsed
 * invitation, the sent reply, the stored copy, the calendar items or the state the service
 * reports.
 */
using MimeKit;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Providers;
using Seldevex.Core.Services;
using Xunit;

namespace Seldevex.Core.Tests;

public class MailInvitationServiceTests
{
    private readonly MailAccount _account = new()
    {
        Id = Guid.NewGuid(),
        Address = "ann@example.com",
        SenderName = "Ann",
        ProviderType = MailProviderType.IMAP4,
        CalendarIntegrationSource = AccountIntegrationSource.Local,
        ServerInformation = new CustomServerInformation { OutgoingServer = "smtp.example.com" }
    };

    private readonly InMemoryCalendarService _calendar = new();
    private readonly InMemoryCalDavChangeProcessor _store;
    private readonly RecordingSmtpTransport _smtp = new();
    private readonly MailInvitationService _service;

    /// <summary>
    /// Each test gets a new instance, so the calendar, store and SMTP records start empty.
    /// </summary>
    public MailInvitationServiceTests()
    {
        var accounts = new InMemoryAccountService();
        accounts.Accounts.Add(_account);
        // The account's only calendar, marked primary.
        _calendar.Calendars.Add(new AccountCalendar { Id = Guid.NewGuid(), AccountId = _account.Id, Name = "Calendar", IsPrimary = true });
        // The store shares _calendar, so items it creates appear in _calendar.Items.
        _store = new InMemoryCalDavChangeProcessor(_calendar);
        // No request delegator is given and the provider registry has no modules, so these tests
        // use the local path.
        _service = new MailInvitationService(accounts, _calendar, new InMemoryMailService(), _store, new LocalInvitationEngine(), new IcsCalDavClient(),
            _smtp, requestDelegator: null!, new FixedPreferences(), new MailProviderRegistry(() => []), new UnlockedApp());
    }

    /// <summary>
    /// The VTIMEZONE has only a STANDARD rule at +01:00, so 10:00 Europe/Berlin on 10 March 2030 is
    /// 09:00 UTC, as the parse test expects.
    /// </summary>
    private static MimeMessage Invitation(string method, int sequence, string status = "CONFIRMED")
    {
        // The final empty string makes the joined text end with CRLF.
        var ics = string.Join("\r\n",
            "BEGIN:VCALENDAR", "VERSION:2.0", "PRODID:-//Test//EN", "METHOD:" + method,
            "BEGIN:VTIMEZONE", "TZID:Europe/Berlin", "BEGIN:STANDARD", "DTSTART:19701025T030000", "TZOFFSETFROM:+0200", "TZOFFSETTO:+0100", "END:STANDARD", "END:VTIMEZONE",
            "BEGIN:VEVENT", "UID:plan-42@example.com", "SEQUENCE:" + sequence, "DTSTAMP:20260101T080000Z",
            "DTSTART;TZID=Europe/Berlin:20300310T100000", "DTEND;TZID=Europe/Berlin:20300310T110000", "SUMMARY:Planning", "STATUS:" + status,
            "ORGANIZER;CN=Bob:mailto:bob@example.com",
            "ATTENDEE;CN=Ann;PARTSTAT=NEEDS-ACTION;RSVP=TRUE:mailto:ANN@example.com",
            "ATTENDEE;CN=Cy;PARTSTAT=ACCEPTED:mailto:cy@example.com",
            "END:VEVENT", "END:VCALENDAR", "");
        var calendarPart = new TextPart("calendar") { Text = ics };
        // The method is set both as a Content-Type parameter and as METHOD inside the calendar
        // text.
        calendarPart.ContentType.Parameters.Add("method", method);

        // A multipart/alternative body puts the calendar part next to a plain-text part.
        var message = new MimeMessage { Subject = "Invitation: Planning", Body = new MultipartAlternative { new TextPart("plain") { Text = "Join us" }, calendarPart } };
        message.From.Add(new MailboxAddress("Bob", "bob@example.com"));
        message.To.Add(new MailboxAddress("Ann", "ann@example.com"));
        return message;
    }

    /// <summary>
    /// Each call gives a new unique id; Id is the mail copy id, "request-1" in the provider test's
    /// mapping.
    /// </summary>
    private MailCopy Mail(string id) => new() { Id = id, UniqueId = Guid.NewGuid(), AssignedAccount = _account, ItemType = MailItemType.CalendarInvitation };

    [Fact]
    public void Parses_the_meeting_request_of_a_mail()
    {
        var invitation = _service.Parse(Invitation("REQUEST", 0));

        Assert.Equal(MailInvitationMethod.Request, invitation.Method);
        Assert.Equal(("plan-42@example.com", "Planning", "bob@example.com", "Bob"), (invitation.Uid, invitation.Summary, invitation.OrganizerEmail, invitation.OrganizerName));
        Assert.Equal(new DateTimeOffset(2030, 3, 10, 9, 0, 0, TimeSpan.Zero), invitation.Start);
        // NEEDS-ACTION comes back as NotResponded, and each address keeps the case it has in the
        // invitation.
        Assert.Equal([("ANN@example.com", AttendeeStatus.NotResponded), ("cy@example.com", AttendeeStatus.Accepted)], invitation.Attendees.Select(a => (a.Email, a.Status)));
        // A message with no calendar part parses to null.
        Assert.Null(_service.Parse(new MimeMessage { Body = new TextPart("plain") { Text = "no calendar" } }));
    }

    [Fact]
    public async Task Accepting_on_the_local_calendar_replies_to_the_organizer_and_stores_the_answer_once()
    {
        var mail = Mail("request-1");
        var message = Invitation("REQUEST", 0);
        Assert.True((await _service.GetStateAsync(mail, message)).CanRespond);

        // The comment has surrounding spaces, which the reply's COMMENT no longer has.
        var state = await _service.RespondAsync(mail, message, AttendeeStatus.Accepted, " See you ");

        // Exactly one reply, addressed to the organizer rather than to the other attendee.
        var (_, reply) = Assert.Single(_smtp.Sent);
        Assert.Equal("bob@example.com", ((MailboxAddress)reply.To.Single()).Address);
        var itip = reply.BodyParts.OfType<TextPart>().Single(part => part.ContentType.IsMimeType("text", "calendar"));
        Assert.Equal("REPLY", itip.ContentType.Parameters["method"]);
        var replyEvent = Ical.Net.Calendar.Load(itip.Text)!.Events.Single();
        Assert.Equal("REPLY", Ical.Net.Calendar.Load(itip.Text)!.Method);
        // The reply carries the invitation's time zone definition.
        Assert.Equal("Europe/Berlin", Ical.Net.Calendar.Load(itip.Text)!.TimeZones.Single().TzId);
        // Only the answering attendee is in the reply, with ACCEPTED and the trimmed comment.
        Assert.Equal(("plan-42@example.com", "ACCEPTED", "See you"), (replyEvent.Uid, replyEvent.Attendees.Single().ParticipationStatus, replyEvent.Properties.Get<string>("COMMENT")));

        var item = Assert.Single(_calendar.Items);
        Assert.Equal(item.Id, state.CalendarItemId);
        Assert.Equal(AttendeeStatus.Accepted, state.CurrentResponse);
        // The stored copy has no METHOD, so it is kept as a plain calendar resource, not as an
        // iTIP message.
        var stored = Ical.Net.Calendar.Load(_store.Resources[item.Id].Snapshot.IcsContent)!;
        Assert.Null(stored.Method);
        Assert.Equal("ACCEPTED", stored.Events.Single().Attendees.Single(a => a.Value!.OriginalString.EndsWith("ANN@example.com")).ParticipationStatus);

        // The same answer again rewrites the copy but sends no second reply.
        await _service.RespondAsync(mail, message, AttendeeStatus.Accepted, null!);
        // Still one message in total and still one calendar item after the second answer.
        Assert.Single(_smtp.Sent);
        Assert.Single(_calendar.Items);
    }

    [Fact]
    public async Task A_cancellation_removes_the_answered_event_from_the_local_calendar()
    {
        // The event must first be answered so that a local item exists for the cancellation to
        // remove.
        await _service.RespondAsync(Mail("request-1"), Invitation("REQUEST", 0), AttendeeStatus.Tentative, null!);
        var cancelMail = Mail("cancel-1");
        // Sequence 1 is higher than the request's 0, and the event status is CANCELLED.
        var cancel = Invitation("CANCEL", 1, "CANCELLED");

        // The state is read before removal so both states can be compared.
        var before = await _service.GetStateAsync(cancelMail, cancel);
        var after = await _service.RemoveCancelledEventAsync(cancelMail, cancel);

        Assert.True(before.IsCancelled);
        Assert.True(before.CanRemoveFromCalendar);
        Assert.False(before.CanRespond);
        Assert.Empty(_calendar.Items);
        // After removal the state has no item and removal is no longer offered.
        Assert.Null(after.CalendarItemId);
        Assert.False(after.CanRemoveFromCalendar);
    }

    [Fact]
    public async Task A_provider_account_answers_through_the_provider_and_reports_its_refusal()
    {
        var providerAccount = new MailAccount { Id = Guid.NewGuid(), Address = "ann@example.com", ProviderType = MailProviderType.Outlook };
        var accounts = new InMemoryAccountService();
        accounts.Accounts.Add(providerAccount);
        var calendar = new InMemoryCalendarService();
        calendar.Calendars.Add(new AccountCalendar { Id = Guid.NewGuid(), AccountId = providerAccount.Id, IsPrimary = true });
        // The item already exists and is linked to the mail copy by the mapping added below, not
        // by a stored iCalendar copy.
        var item = new CalendarItem { Id = Guid.NewGuid(), CalendarId = calendar.Calendars[0].Id, RemoteEventId = "AAMk-1", Title = "Planning" };
        calendar.Items.Add(item);
        var store = new InMemoryCalDavChangeProcessor(calendar);
        store.Mappings.Add(new MailInvitationCalendarMapping { AccountId = providerAccount.Id, MailCopyId = "request-1", InvitationUid = "plan-42@example.com", CalendarItemId = item.Id });
        var delegator = new ProviderDelegator();
        // Its module's traits say that invitations are answered through the provider for Outlook
        // accounts.
        var registry = new MailProviderRegistry(() => [new ProviderModule(MailProviderType.Outlook, new() { AnswersInvitationsThroughProvider = true })]);
        var service = new MailInvitationService(accounts, calendar, new InMemoryMailService(), store, new LocalInvitationEngine(), new IcsCalDavClient(),
            _smtp, delegator, new FixedPreferences(), registry, new UnlockedApp());
        var mail = new MailCopy { Id = "request-1", UniqueId = Guid.NewGuid(), AssignedAccount = providerAccount, ItemType = MailItemType.CalendarInvitation };

        var state = await service.RespondAsync(mail, Invitation("REQUEST", 0), AttendeeStatus.Tentative, " maybe ");

        var sent = Assert.Single(delegator.Requests);
        // Tentative becomes TentativelyAcceptEvent for the mapped item, and the comment is
        // trimmed.
        Assert.Equal((CalendarSynchronizerOperation.TentativelyAcceptEvent, item.Id, "maybe"), (sent.Operation, sent.CalendarItem.Id, sent.ResponseComment));
        Assert.Equal(AttendeeStatus.Tentative, state.CurrentResponse);
        // The provider path sends no mail itself.
        Assert.Empty(_smtp.Sent);

        // From now on the delegator returns this error; the service turns it into a
        // MailInvitationException with the read-only calendar message.
        delegator.Error = new Seldevex.Core.Domain.Exceptions.ReadOnlyCalendarException();
        var refused = await Assert.ThrowsAsync<MailInvitationException>(() => service.RespondAsync(mail, Invitation("REQUEST", 0), AttendeeStatus.Declined, null!));
        Assert.Equal(Seldevex.Core.Domain.Translator.CalendarReadOnly_Message, refused.Message);
    }

    /// <summary>
    /// A registry entry pairing a provider type with its traits.
    /// </summary>
    private sealed record ProviderModule(MailProviderType ProviderType, Seldevex.Core.Domain.Models.Accounts.MailProviderTraits Traits) : Seldevex.Services.Interfaces.IMailProviderModule;

    /// <summary>
    /// Hands calendar answers to the provider's synchronizer: keeps them, and refuses with Error when one is set.
    /// </summary>
    private sealed class ProviderDelegator : ISeldevexRequestDelegator
    {
        public List<CalendarOperationPreparationRequest> Requests { get; } = [];
        /// <summary>
        /// Null means the delegated request succeeded.
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// The request is recorded before the result is returned, so refused requests are recorded
        /// too.
        /// </summary>
        public Task<Seldevex.Core.Domain.Models.MailItem.SeldevexRequestDelegationResult> ExecuteAsync(CalendarOperationPreparationRequest request)
        {
            Requests.Add(request);
            return Task.FromResult(new Seldevex.Core.Domain.Models.MailItem.SeldevexRequestDelegationResult { Error = Error });
        }

        /// <summary>
        /// All other request kinds throw NotSupportedException.
        /// </summary>
        public Task<Seldevex.Core.Domain.Models.MailItem.SeldevexRequestDelegationResult> ExecuteAsync(Seldevex.Core.Requests.Folder.FolderOperationPreperationRequest request) => throw new NotSupportedException();
        public Task<Seldevex.Core.Domain.Models.MailItem.SeldevexRequestDelegationResult> ExecuteAsync(Seldevex.Core.Domain.Models.Contacts.ContactOperationPreparationRequest request) => throw new NotSupportedException();
        public Task ExecuteAsync(IEnumerable<Seldevex.Core.Domain.Models.Contacts.ContactOperationPreparationRequest> requests) => throw new NotSupportedException();
        public Task ExecuteAsync(Seldevex.Services.Models.MailItem.DraftPreparationRequest request) => throw new NotSupportedException();
        public Task ExecuteAsync(Seldevex.Core.Requests.Mail.SendDraftPreparationRequest request) => throw new NotSupportedException();
        public Task ExecuteAsync(Guid accountId, IEnumerable<Seldevex.Core.Domain.Interfaces.IRequestBase> requests) => throw new NotSupportedException();
        public Task<Seldevex.Core.Domain.Models.MailItem.SeldevexRequestDelegationResult> ExecuteWithResultAsync(Seldevex.Core.Domain.Models.MailItem.MailOperationPreperationRequest request) => throw new NotSupportedException();
        public Task ExecuteLocalAsync(Seldevex.Core.Requests.Contact.ApplicationLocalContactRequest request) => throw new NotSupportedException();
    }

    [Fact]
    public async Task Only_real_answers_to_a_request_are_accepted()
    {
        // NotResponded is not a real answer and is rejected with ArgumentOutOfRangeException.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => _service.RespondAsync(Mail("r"), Invitation("REQUEST", 0), AttendeeStatus.NotResponded, null!));
        // A cancellation cannot be answered, and one with no stored event cannot be removed
        // either.
        await Assert.ThrowsAsync<MailInvitationException>(() => _service.RespondAsync(Mail("c"), Invitation("CANCEL", 1), AttendeeStatus.Accepted, null!));
        await Assert.ThrowsAsync<MailInvitationException>(() => _service.RemoveCancelledEventAsync(Mail("c"), Invitation("CANCEL", 1)));
        // None of the refused calls sent a mail.
        Assert.Empty(_smtp.Sent);
    }
}
