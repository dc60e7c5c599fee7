using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MimeKit;
using Serilog;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;

namespace Seldevex.Core.Synchronizers.CalDav;

/// <summary>
/// Keeps the normalized <see cref="CalendarAttachment"/> rows of a CalDAV event aligned with the
/// attachments the server returned: file rows are reused across syncs (so downloaded copies survive),
/// removed attachments drop their row and only then their downloaded copy, and new attachments with an
/// inline body are written into a per-event folder. A copy is never deleted while another row still
/// points at the same path.
/// </summary>
public static class CalDavAttachmentRows
{
    private static readonly Serilog.ILogger Logger = Log.ForContext(typeof(CalDavAttachmentRows));

    // Characters that are invalid or awkward in a file name (`<`, `>`, `:`, `"`, `/`, `\\`, `|`, `?`, `*`).
    private static readonly char[] InvalidFileNameCharacters = ['<', '>', ':', '"', '/', '\\', '|', '?', '*'];

    private const int MaximumFileNameLength = 120;

    /// <summary>
    /// Make the stored attachment rows of an event match <paramref name="attachments"/>. Rows are keyed on
    /// the server's attachment id, so an attachment keeps its row — and its downloaded copy — across
    /// syncs while its id stays the same.
    /// </summary>
    public static async Task ReplaceAsync(ICalendarService calendarService,
                                          Guid calendarItemId,
                                          IReadOnlyList<CalDavEventAttachment> attachments,
                                          string attachmentsRoot,
                                          bool storeInlineData)
    {
        ArgumentNullException.ThrowIfNull(calendarService);

        // A null result from the service is treated as no stored rows.
        var existing = await calendarService.GetAttachmentsAsync(calendarItemId).ConfigureAwait(false) ?? [];
        // When stored rows share a remote id, only the first is reused; the others get no match,
        // so they are dropped and their copies deleted unless the path is still in use.
        var existingByRemoteId = existing
            .Where(row => !string.IsNullOrWhiteSpace(row.RemoteAttachmentId))
            .GroupBy(row => row.RemoteAttachmentId, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);

        var rows = new List<CalendarAttachment>();
        var seenRemoteIds = new HashSet<string>(StringComparer.Ordinal);
        // Paths are compared ignoring case, so "A.pdf" and "a.pdf" count as the same file, both
        // for suffixing and for the delete check.
        var usedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var attachment in attachments ?? [])
        {
            if (string.IsNullOrWhiteSpace(attachment.RemoteAttachmentId) || !seenRemoteIds.Add(attachment.RemoteAttachmentId))
                continue; // Skip empty and repeated ids: a single row per attachment.

            existingByRemoteId.TryGetValue(attachment.RemoteAttachmentId, out var previous);

            var fileName = string.IsNullOrWhiteSpace(attachment.FileName) ? "attachment" : attachment.FileName;
            var row = new CalendarAttachment
            {
                Id = previous?.Id ?? Guid.NewGuid(),
                CalendarItemId = calendarItemId,
                RemoteAttachmentId = attachment.RemoteAttachmentId,
                FileName = fileName,
                Size = attachment.Size,
                ContentType = string.IsNullOrWhiteSpace(attachment.ContentType) ? MimeTypes.GetMimeType(fileName) : attachment.ContentType,

                // Preserve the timestamp of rows the event already owned.
                LastModified = previous?.LastModified ?? DateTimeOffset.UtcNow,
            };

            // A previous copy is reused only while the file still exists. Otherwise the inline
            // body is written again if there is one, or the row becomes metadata-only.
            if (previous is { IsDownloaded: true } && !string.IsNullOrWhiteSpace(previous.LocalFilePath) && File.Exists(previous.LocalFilePath))
            {
                // Same attachment id: keep the existing local copy.
                row.IsDownloaded = true;
                row.LocalFilePath = previous.LocalFilePath;
            }
            else if (attachment.InlineData != null && storeInlineData && !string.IsNullOrWhiteSpace(attachmentsRoot))
            {
                // Inline bodies are only written when the caller asks for it.
                var localPath = await TryWriteInlineAsync(attachmentsRoot, calendarItemId, fileName, attachment.InlineData, usedPaths).ConfigureAwait(false);
                // A failed write leaves a metadata-only row rather than failing the whole sync.
                row.IsDownloaded = localPath != null;
                row.LocalFilePath = localPath ?? string.Empty;
            }
            else
            {
                // Not stored at sync time: keep a metadata-only row.
                row.LocalFilePath = string.Empty;
            }

            // A path is recorded as soon as its row is built. Later inline writes then pick a
            // suffixed name instead of overwriting it, and the cleanup below leaves that file
            // alone.
            if (!string.IsNullOrWhiteSpace(row.LocalFilePath))
                usedPaths.Add(row.LocalFilePath);

            rows.Add(row);
        }

        // Rows are compared by value: nothing is rewritten when the stored rows already match.
        if (IsUnchanged(existing, rows))
            return;

        // Deleting every row before inserting removes the rows the server no longer reports. Kept
        // rows come back under their previous Id.
        await calendarService.DeleteAttachmentsAsync(calendarItemId).ConfigureAwait(false);
        if (rows.Count > 0)
            await calendarService.InsertOrReplaceAttachmentsAsync(rows).ConfigureAwait(false);

        // Delete removed copies only once their row is gone, and never while a kept row still uses the path.
        foreach (var removed in existing.Where(row => !rows.Any(kept => kept.Id == row.Id) && row.IsDownloaded && !usedPaths.Contains(row.LocalFilePath ?? string.Empty)))
            TryDeleteOwnedFile(attachmentsRoot, removed.LocalFilePath);
    }

    /// <summary>
    /// The "N" format gives the folder name as 32 hex digits without hyphens.
    /// </summary>
    public static string GetItemFolder(string attachmentsRoot, Guid calendarItemId)
        => Path.Combine(attachmentsRoot, calendarItemId.ToString("N"));

    /// <summary>
    /// Reduce a server-provided file name to a safe single path segment (no separators, no invalid
    /// characters, not a dot entry), keeping the extension intact and the base name within the filesystem
    /// name limit.
    /// </summary>
    public static string ToSafeFileName(string fileName)
    {
        // Backslashes become slashes before GetFileName, so "..\\dir\\a.txt" reduces to "a.txt" on
        // any platform.
        var safe = new string(Path.GetFileName((fileName ?? string.Empty).Replace('\\', '/'))
            .Select(character => char.IsControl(character) || InvalidFileNameCharacters.Contains(character) ? '_' : character)
            .ToArray())
            .Trim()
            .TrimEnd('.');

        if (safe.Length > MaximumFileNameLength)
        {
            var extension = Path.GetExtension(safe);
            // The extension is kept and the base is cut: a 130-character name ending in ".pdf"
            // keeps 116 characters plus ".pdf", 120 in all.
            safe = extension.Length < MaximumFileNameLength ? safe[..(MaximumFileNameLength - extension.Length)] + extension : safe[..MaximumFileNameLength];
        }

        return string.IsNullOrWhiteSpace(safe) || safe is "." or ".." ? "attachment" : safe;
    }

    private static bool IsUnchanged(List<CalendarAttachment> existing, List<CalendarAttachment> rows)
    {
        // LastModified is not compared, so a timestamp difference alone never triggers a rewrite.
        if (existing.Count != rows.Count)
            return false;

        return rows.All(row => existing.Any(old => old.Id == row.Id
                                                    && string.Equals(old.RemoteAttachmentId, row.RemoteAttachmentId, StringComparison.Ordinal)
                                                    && string.Equals(old.FileName, row.FileName, StringComparison.Ordinal)
                                                    && string.Equals(old.ContentType, row.ContentType, StringComparison.Ordinal)
                                                    && old.Size == row.Size
                                                    && old.IsDownloaded == row.IsDownloaded
                                                    && string.Equals(old.LocalFilePath ?? string.Empty, row.LocalFilePath ?? string.Empty, StringComparison.Ordinal)));
    }

    private static async Task<string> TryWriteInlineAsync(string attachmentsRoot,
                                                          Guid calendarItemId,
                                                          string fileName,
                                                          byte[] data,
                                                          HashSet<string> usedPaths)
    {
        try
        {
            var folder = GetItemFolder(attachmentsRoot, calendarItemId);
            Directory.CreateDirectory(folder);

            var safeName = ToSafeFileName(fileName);
            var path = Path.Combine(folder, safeName);
            var suffix = 1;

            // A taken "a.pdf" becomes "a (1).pdf", then "a (2).pdf", until the path is free.
            while (usedPaths.Contains(path) || File.Exists(path))
            {
                // Same sanitized name twice in one event: keep both copies side by side.
                path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(safeName)} ({suffix}){Path.GetExtension(safeName)}");
                suffix++;
            }

            // The chosen path is free, so no other copy on disk is overwritten.
            await File.WriteAllBytesAsync(path, data).ConfigureAwait(false);
            return path;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Logger.Warning(exception, "Could not store an inline CalDAV attachment of calendar item {CalendarItemId}", calendarItemId);
            return null;
        }
    }

    private static void TryDeleteOwnedFile(string attachmentsRoot, string path)
    {
        // Without a root nothing is deleted, because ownership cannot be checked.
        if (string.IsNullOrWhiteSpace(attachmentsRoot) || string.IsNullOrWhiteSpace(path))
            return;

        try
        {
            // Only ever delete paths inside the attachments root: rows can carry paths chosen elsewhere.
            var rootPath = Path.GetFullPath(attachmentsRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var filePath = Path.GetFullPath(path);

            // The root keeps a trailing separator, so a root of "/data/att" does not match
            // "/data/att2/x.pdf".
            if (filePath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase) && File.Exists(filePath))
                File.Delete(filePath);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            Logger.Debug(exception, "Could not delete a removed calendar attachment copy");
        }
    }
}
