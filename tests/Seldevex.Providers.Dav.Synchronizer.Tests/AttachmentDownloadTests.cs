/*
 * Exercises CalDavSynchronizationEngine.DownloadAttachmentAsync against the fixture's CalDAV
 * server, with in-memory calendar and iCalendar stores in place of the local database. Each test
 * stores an event whose iCalendar copy carries an ATTACH line through StoreEvent. It then builds a
 * fresh engine over the shared client and stores, and checks both the written file and the
 * attachment row. One test downloads a URI on the account's own server. The other writes inline
 * BASE64 data, and expects a plain-HTTP URI on another host to be refused with nothing left on
 * disk.
 */
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Providers.Dav.Synchronizers;
using Seldevex.Providers.Dav.Synchronizers.CalDav;
using Xunit;

namespace Seldevex.Providers.Dav.Synchronizer.Tests;

/// <summary>
/// Shares the server fixture with the other classes in this xUnit collection, so their tests do not
/// run in parallel with these.
/// </summary>
[Collection(RadicaleCollection.Name)]
public sealed class AttachmentDownloadTests(RadicaleFixture radicale) : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temporary folder, and
    /// Dispose deletes it with everything written into it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("seldevex-attachments-").FullName;
    private readonly InMemoryCalendarService _calendars = new();
    private readonly InMemoryIcsStore _ics = new();
    /// <summary>
    /// The client goes through CountingHandler to the real network, so downloads hit the fixture's
    /// server.
    /// </summary>
    private readonly CalDavClient _client = new(new HttpClient(new CountingHandler()));

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    /// <summary>
    /// Built anew on each access; it is used only to seed the server directly through the client.
    /// </summary>
    private CalDavConnectionSettings Settings => new() { ServiceUri = radicale.ServiceUri, Username = RadicaleFixture.User, Password = RadicaleFixture.Password };

    /// <summary>
    /// Each access yields a new account Id, but always the fixture's URL and credentials, so the
    /// engine talks to the same server the test seeded.
    /// </summary>
    private MailAccount Account => new()
    {
        Id = Guid.NewGuid(),
        Address = RadicaleFixture.User + "@example.test",
        ServerInformation = new CustomServerInformation
        {
            CalDavServiceUrl = radicale.ServiceUri.AbsoluteUri, CalDavUsername = RadicaleFixture.User, CalDavPassword = RadicaleFixture.Password
        }
    };

    /// <summary>
    /// A stored event whose ATTACH points at <paramref name="attach"/>, with its attachment row.
    /// </summary>
    private (CalendarItem Item, CalendarAttachment Attachment) StoreEvent(string collection, string attach, string remoteAttachmentId)
    {
        // The calendar's remote id is the collection href, and the event's href is that href plus
        // "planning.ics", so callers pass a collection ending in '/'.
        var calendar = new AccountCalendar { Id = Guid.NewGuid(), RemoteCalendarId = collection };
        var item = new CalendarItem { Id = Guid.NewGuid(), CalendarId = calendar.Id, RemoteEventId = "planning" };
        var attachment = new CalendarAttachment { Id = Guid.NewGuid(), CalendarItemId = item.Id, RemoteAttachmentId = remoteAttachmentId, FileName = "notes.txt" };
        _calendars.Calendars.Add(calendar);
        _calendars.Attachments.Add(attachment);
        // Only the calendar, the attachment row and this iCalendar copy are stored; the item
        // itself is never added to the calendar store, so the engine reaches the ATTACH line
        // through the copy keyed by item.Id. The ATTACH line goes between SUMMARY and END:VEVENT,
        // with CRLF line endings throughout.
        _ics.Entries[item.Id] = new InMemoryIcsStore.Entry(Guid.Empty, calendar.Id, item.Id, item.RemoteEventId, collection + "planning.ics", "\"1\"",
            "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\nBEGIN:VEVENT\r\nUID:planning\r\nDTSTAMP:20250101T000000Z\r\n" +
            "DTSTART:20250102T090000Z\r\nDTEND:20250102T100000Z\r\nSUMMARY:Planning\r\n" + attach + "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
        return (item, attachment);
    }

    /// <summary>
    /// Auto-discovery answers null, so the engine can only reach the server through the account's
    /// configured URL.
    /// </summary>
    private CalDavSynchronizationEngine Engine()
        => new(_client, _ics, _calendars, new FixedAutoDiscovery(null), new DavEndpointCache(), DavProviderModule.Registry());

    [Fact]
    public async Task DownloadAttachmentAsync_fetches_from_the_account_server_with_its_credentials()
    {
        // A collection with a random name keeps each test's resources apart on the shared server.
        var collection = await _client.CreateCalendarCollectionAsync(Settings, $"/{RadicaleFixture.User}/", Guid.NewGuid().ToString("N"), "Work", ["VEVENT"]);
        var blob = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\nBEGIN:VEVENT\r\nUID:blob\r\nDTSTAMP:20250101T000000Z\r\nDTSTART:20250101T090000Z\r\nSUMMARY:Blob\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
        // This stored event serves as the remote file: its href becomes the ATTACH URI, so
        // fetching it needs the account's credentials.
        await _client.UpsertCalendarEventAsync(Settings, new CalDavCalendar { RemoteCalendarId = collection }, new CalDavWriteRequest { RemoteEventId = "blob", IcsContent = blob });
        var source = collection + "blob.ics";
        // The attachment's remote id is the same URI as the ATTACH value.
        var (item, attachment) = StoreEvent(collection, "ATTACH;FMTTYPE=text/plain;VALUE=URI:" + source, source);
        var target = Path.Combine(_folder, "notes.txt");

        await Engine().DownloadAttachmentAsync(Account, item, attachment, target);

        // The file must hold exactly what the server returns for the same href.
        Assert.Equal((await _client.GetEventResourceAsync(Settings, source)).IcsContent, await File.ReadAllTextAsync(target));
        Assert.True(attachment.IsDownloaded);
        Assert.Equal(target, attachment.LocalFilePath);
        // After a successful download, no ".part" file may remain beside the target.
        Assert.False(File.Exists(target + ".part"));
    }

    [Fact]
    public async Task DownloadAttachmentAsync_writes_inline_data_and_refuses_foreign_plain_http()
    {
        // The calendar href points at port 1 on loopback, where any connection would fail, so this
        // download can succeed only from the inline data.
        var (inlineItem, inline) = StoreEvent("http://127.0.0.1:1/cal/", "ATTACH;ENCODING=BASE64;VALUE=BINARY;FILENAME=notes.txt:aGVsbG8=", "inline:0");
        var inlineTarget = Path.Combine(_folder, "inline.txt");
        await Engine().DownloadAttachmentAsync(Account, inlineItem, inline, inlineTarget);
        Assert.Equal("hello", await File.ReadAllTextAsync(inlineTarget));

        // Another host gets no credentials, and so only HTTPS.
        var foreign = $"http://localhost:{radicale.Port}/{RadicaleFixture.User}/x.txt";
        // The event sits on the account's server, but the attachment is on "localhost" over plain
        // HTTP, a host name different from the service URI's.
        var (item, attachment) = StoreEvent($"{radicale.ServiceUri}{RadicaleFixture.User}/cal/", "ATTACH;VALUE=URI:" + foreign, foreign);
        var target = Path.Combine(_folder, "foreign.txt");
        await Assert.ThrowsAsync<NotSupportedException>(() => Engine().DownloadAttachmentAsync(Account, item, attachment, target));
        // A refused download may leave neither the target nor its ".part" file behind.
        Assert.False(File.Exists(target) || File.Exists(target + ".part"));
        Assert.False(attachment.IsDownloaded);
    }
}
