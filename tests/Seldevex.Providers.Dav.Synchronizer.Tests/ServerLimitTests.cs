/*
 * Tests how the CalDAV event engine enforces limits a calendar publishes. One test uses the shared
 * Radicale server and checks that a write over max-resource-size fails before upload. The other
 * calls EnsureWithinServerLimits directly with attendee and quota limits. Event builds the
 * iCalendar text for both, with tunable size and attendee count.
 */
using System.Net.Http.Headers;
using System.Text;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Synchronization;
using Seldevex.Providers.Dav.Synchronizers;
using Seldevex.Providers.Dav.Synchronizers.CalDav;
using Xunit;

namespace Seldevex.Providers.Dav.Synchronizer.Tests;

[Collection(RadicaleCollection.Name)]
public sealed class ServerLimitTests(RadicaleFixture radicale)
{
    /// <summary>
    /// Builds a VEVENT whose SUMMARY holds padding 'a' characters, with attendees top-level
    /// ATTENDEE lines plus one more ATTENDEE inside a VALARM. Event(2) thus has three ATTENDEE
    /// lines, of which the limit test expects two to count.
    /// </summary>
    private static string Event(int attendees, int padding = 0)
        => "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nUID:x\r\nSUMMARY:" + new string('a', padding) + "\r\n"
           + string.Concat(Enumerable.Range(0, attendees).Select(index => $"ATTENDEE:mailto:p{index}@example.test\r\n"))
           + "BEGIN:VALARM\r\nATTENDEE:mailto:alarm@example.test\r\nEND:VALARM\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

    [Fact]
    public async Task A_write_larger_than_the_discovered_max_resource_size_is_refused_before_it_reaches_the_server()
    {
        // A fresh user keeps this test's collection apart from other tests on the shared server.
        var (user, password) = radicale.AddUser();
        var client = new CalDavClient(new HttpClient(new CountingHandler()));
        var settings = new CalDavConnectionSettings { ServiceUri = radicale.ServiceUri, Username = user, Password = password };
        var collection = await client.CreateCalendarCollectionAsync(settings, $"/{user}/", Guid.NewGuid().ToString("N"), "Team", ["VEVENT", "VTODO"]);
        // Radicale publishes no limits of its own but serves back what a PROPPATCH sets on the collection.
        using (var http = new HttpClient())
        using (var proppatch = new HttpRequestMessage(new HttpMethod("PROPPATCH"), collection))
        {
            // Credentials are set by hand because this request goes through a plain HttpClient,
            // not CalDavClient.
            proppatch.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}")));
            // Sets max-resource-size to 200 bytes; the 300 padding characters of Event(1, 300)
            // alone exceed it.
            proppatch.Content = new StringContent("""<?xml version="1.0"?><D:propertyupdate xmlns:D="DAV:" xmlns:C="urn:ietf:params:xml:ns:caldav"><D:set><D:prop><C:max-resource-size>200</C:max-resource-size></D:prop></D:set></D:propertyupdate>""", Encoding.UTF8, "application/xml");
            (await http.SendAsync(proppatch)).EnsureSuccessStatusCode();
        }

        var account = new MailAccount
        {
            Id = Guid.NewGuid(),
            Address = "tester@example.test",
            ProviderType = MailProviderType.IMAP4,
            TaskIntegrationSource = AccountIntegrationSource.ProtocolBased,
            IsTaskAccessGranted = true,
            CalendarIntegrationSource = AccountIntegrationSource.ProtocolBased,
            IsCalendarAccessEnabled = true,
            IsCalendarAccessGranted = true,
            ServerInformation = new CustomServerInformation
            {
                CalendarSupportMode = ImapCalendarSupportMode.CalDav,
                CalDavServiceUrl = radicale.ServiceUri.AbsoluteUri,
                CalDavUsername = user,
                CalDavPassword = password
            }
        };
        // Kept in a variable so both engines below get the same instance.
        var state = new TransientCalDavStateStore();
        var calendars = new InMemoryCalendarService();
        // RemoteCalendarId is the collection URL returned by the create call, so the engine
        // resolves the calendar to the patched collection.
        var calendar = new AccountCalendar { Id = Guid.NewGuid(), AccountId = account.Id, RemoteCalendarId = collection };
        calendars.Calendars.Add(calendar);
        // The task sync discovers the account; the event engine sharing its state store then knows the limit.
        await new CalDavTaskSynchronizationEngine(client, new InMemoryTaskService(), new InMemoryIcsStore(), new FixedAutoDiscovery(null), state,
            new DavEndpointCache(), DavProviderModule.Registry()).SynchronizeAsync(account, new TaskSynchronizationOptions { Type = TaskSynchronizationType.Full });
        var engine = new CalDavSynchronizationEngine(client, new InMemoryIcsStore { Calendar = calendars }, calendars, new FixedAutoDiscovery(null),
            new DavEndpointCache(), DavProviderModule.Registry(), state);

        // The last argument supplies the ICS text, here more than 300 bytes against the 200-byte
        // limit.
        var tooLarge = await Assert.ThrowsAsync<DavRequestException>(() =>
            engine.WriteInvitationCopyAsync(account, calendar.Id, null!, "big", _ => Event(1, 300), CancellationToken.None));

        // The refusal carries 403 and the max-resource-size condition. The GET that follows finds
        // no big.ics, so nothing was stored.
        Assert.Equal((403, Translator.DavError_ResourceTooLarge), (tooLarge.StatusCode, tooLarge.Message));
        Assert.True(tooLarge.HasError("max-resource-size"));
        Assert.True((await client.GetEventResourceAsync(settings, collection + "big.ics")).IsDeleted);
    }

    [Fact]
    public void EnsureWithinServerLimits_refuses_what_the_calendar_publishes_it_cannot_take()
    {
        // Attendees of an alarm don't count, and an object already over the limit may stay as large as it was.
        var limit = new CalDavCalendarState { MaxAttendeesPerInstance = 2 };
        // Two counted attendees equal the limit, so this passes with no previous version.
        CalDavSynchronizationEngine.EnsureWithinServerLimits(limit, Event(2), null);
        // Three is over the limit, but so was the stored version, and an unchanged count is let
        // through.
        CalDavSynchronizationEngine.EnsureWithinServerLimits(limit, Event(3), Event(3));
        // Four against a stored three is growth past the limit, so it throws.
        Assert.Equal(Translator.DavError_TooManyAttendees,
            Assert.Throws<DavRequestException>(() => CalDavSynchronizationEngine.EnsureWithinServerLimits(limit, Event(4), Event(3))).Message);

        // Only growth counts against the quota.
        var quota = new CalDavCalendarState { QuotaAvailableBytes = 10 };
        // Shrinking from 500 padding characters to 5 adds nothing, so 10 available bytes suffice.
        CalDavSynchronizationEngine.EnsureWithinServerLimits(quota, Event(0, 5), Event(0, 500));
        // Going from no padding to 50 adds about 50 bytes against 10 available; the error carries
        // 507, the WebDAV Insufficient Storage status.
        Assert.Equal(507, Assert.Throws<DavRequestException>(() => CalDavSynchronizationEngine.EnsureWithinServerLimits(quota, Event(0, 50), Event(0))).StatusCode);
    }
}
