/*
 * Checks how CalDavAttachmentRows keeps an item's attachment rows and files, using the in-memory
 * calendar service and a private temporary folder. ReplaceAsync is called with the remote
 * attachment list; the tests then read the rows from the service's Attachments dictionary and the
 * files on disk. ToSafeFileName is checked on its own with hostile and overlong names. xUnit
 * builds a new instance for each test, so every test gets its own folder and item id, and Dispose
 * removes the folder afterwards.
 */
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Synchronizers.CalDav;
using Xunit;

namespace Seldevex.Core.Tests;

public class CalDavAttachmentRowsTests : IDisposable
{
    /// <summary>
    /// The "N" format gives the GUID as 32 hex digits with no dashes, so the folder name stays one
    /// plain segment that no other run shares.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "seldevex-attachments-" + Guid.NewGuid().ToString("N"));
    private readonly InMemoryCalendarService _calendar = new();
    private readonly Guid _itemId = Guid.NewGuid();

    /// <summary>
    /// The Exists check covers tests that never wrote a file; the recursive delete removes the item
    /// folders ReplaceAsync created under the root.
    /// </summary>
    public void Dispose()
    {
        if (Directory.Exists(_root))
            Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public async Task Inline_attachments_are_written_into_the_event_folder_and_same_names_kept_apart()
    {
        // Four inputs: "a" carries a parent-directory path, "b" appears twice with different
        // names, and "c" has no inline bytes.
        await CalDavAttachmentRows.ReplaceAsync(_calendar, _itemId,
        [
            new CalDavEventAttachment { RemoteAttachmentId = "a", FileName = "../agenda.pdf", InlineData = [1, 2, 3] },
            new CalDavEventAttachment { RemoteAttachmentId = "b", FileName = "agenda.pdf", InlineData = [4] },
            new CalDavEventAttachment { RemoteAttachmentId = "b", FileName = "repeat.pdf", InlineData = [5] },
            new CalDavEventAttachment { RemoteAttachmentId = "c", FileName = "big.zip" },
        ], _root, storeInlineData: true);

        var rows = _calendar.Attachments[_itemId];
        var folder = CalDavAttachmentRows.GetItemFolder(_root, _itemId);
        // The repeated "b" gives only one row, and the bytes checked below show that row came from
        // its first entry.
        Assert.Equal(["a", "b", "c"], rows.Select(row => row.RemoteAttachmentId));
        // "../agenda.pdf" ends up inside the item folder as plain "agenda.pdf", so the later
        // "agenda.pdf" cannot overwrite it and gets the " (1)" suffix.
        Assert.Equal(Path.Combine(folder, "agenda.pdf"), rows[0].LocalFilePath);
        Assert.Equal(Path.Combine(folder, "agenda (1).pdf"), rows[1].LocalFilePath);
        Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(rows[1].LocalFilePath));
        // Without inline data no copy exists, yet the content type is still taken from the ".zip"
        // extension.
        Assert.False(rows[2].IsDownloaded);
        Assert.Equal("application/zip", rows[2].ContentType);
    }

    [Fact]
    public async Task A_kept_attachment_keeps_its_row_and_copy_and_a_removed_one_loses_its_copy()
    {
        await CalDavAttachmentRows.ReplaceAsync(_calendar, _itemId,
        [
            new CalDavEventAttachment { RemoteAttachmentId = "keep", FileName = "keep.txt", InlineData = [1] },
            new CalDavEventAttachment { RemoteAttachmentId = "drop", FileName = "drop.txt", InlineData = [2] },
        ], _root, storeInlineData: true);
        // Keyed by remote id so the row id and file path from the first pass can be compared after
        // the second.
        var before = _calendar.Attachments[_itemId].ToDictionary(row => row.RemoteAttachmentId);

        // "keep" now arrives without inline bytes and "drop" is missing from the list.
        await CalDavAttachmentRows.ReplaceAsync(_calendar, _itemId,
            [new CalDavEventAttachment { RemoteAttachmentId = "keep", FileName = "keep.txt" }], _root, storeInlineData: true);

        var kept = Assert.Single(_calendar.Attachments[_itemId]);
        // The row id survives, and the file written in the first pass still counts as downloaded.
        Assert.Equal(before["keep"].Id, kept.Id);
        Assert.True(kept.IsDownloaded);
        Assert.True(File.Exists(kept.LocalFilePath));
        Assert.False(File.Exists(before["drop"].LocalFilePath));

        // A new attachment named "keep.txt" comes before the kept one; the check below shows the
        // kept file's original single byte is not overwritten.
        await CalDavAttachmentRows.ReplaceAsync(_calendar, _itemId,
        [
            new CalDavEventAttachment { RemoteAttachmentId = "new", FileName = "keep.txt", InlineData = [9] },
            new CalDavEventAttachment { RemoteAttachmentId = "keep", FileName = "keep.txt" },
        ], _root, storeInlineData: true);
        Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(_calendar.Attachments[_itemId].Single(row => row.RemoteAttachmentId == "keep").LocalFilePath));
    }

    [Fact]
    public async Task A_copy_outside_the_attachments_root_is_never_deleted()
    {
        // GetTempFileName creates an empty file directly in the temp folder, outside _root.
        var outside = Path.GetTempFileName();
        try
        {
            // The row is seeded directly rather than through ReplaceAsync, so its path points
            // outside the attachments root.
            _calendar.Attachments[_itemId] = [new CalendarAttachment { Id = Guid.NewGuid(), CalendarItemId = _itemId, RemoteAttachmentId = "x", FileName = "x", IsDownloaded = true, LocalFilePath = outside }];

            // An empty remote list removes every row of the item, but the file outside the root
            // stays on disk.
            await CalDavAttachmentRows.ReplaceAsync(_calendar, _itemId, [], _root, storeInlineData: true);

            Assert.Empty(_calendar.Attachments[_itemId]);
            Assert.True(File.Exists(outside));
        }
        finally
        {
            File.Delete(outside);
        }
    }

    /// <summary>
    /// Separators and the parent segments they produce are dropped, each of &lt;, &gt;, : and ?
    /// becomes "_", a name with nothing usable left becomes "attachment", and a trailing dot is
    /// removed.
    /// </summary>
    [Theory]
    [InlineData("..\\..\\etc\\passwd", "passwd")]
    [InlineData("a<b>:c?.txt", "a_b__c_.txt")]
    [InlineData("..", "attachment")]
    [InlineData("report.", "report")]
    public void Server_file_names_become_one_safe_segment(string name, string expected)
        => Assert.Equal(expected, CalDavAttachmentRows.ToSafeFileName(name));

    [Fact]
    public void A_long_name_keeps_its_extension_within_120_characters()
    {
        // 130 x's plus ".pdf" is 134 characters; the result is 116 x's followed by ".pdf", exactly
        // 120 characters.
        var safe = CalDavAttachmentRows.ToSafeFileName(new string('x', 130) + ".pdf");

        Assert.Equal(120, safe.Length);
        Assert.EndsWith(".pdf", safe);
        // The part after the dot here has 131 characters, longer than the limit on its own, and
        // the result is still cut to exactly 120.
        Assert.Equal(120, CalDavAttachmentRows.ToSafeFileName("notes." + new string('x', 130)).Length);
    }
}
