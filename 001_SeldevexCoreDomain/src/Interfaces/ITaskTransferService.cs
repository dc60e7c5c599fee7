using System;
using System.Collections.Generic;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Serializes account tasks to portable import/export formats. Content-only: results
/// carry title/notes/schedule and the source ProviderTaskId, never identity or source
/// associations, so an imported task always becomes target-account-owned.
/// </summary>
public interface ITaskTransferService
{
    /// <summary>Serializes tasks as a RFC 5545 VCALENDAR with VTODO entries (ProviderTaskId becomes the UID).</summary>
    string ExportIcs(IReadOnlyList<AccountTask> tasks, string calendarName);

    /// <summary>Serializes tasks as CSV; <paramref name="listNames"/> maps ListId to the list name column.</summary>
    string ExportCsv(IReadOnlyList<AccountTask> tasks, IReadOnlyDictionary<Guid, string> listNames);

    /// <summary>Parses a VCALENDAR for VTODO entries; imported UIDs become the new ProviderTaskId.</summary>
    IReadOnlyList<AccountTask> ImportIcs(string content);

    /// <summary>
    /// Parses CSV produced by ExportCsv (or a compatible subset). Unknown/missing columns fall
    /// back to defaults; comments and blank lines are skipped. RRULE is not carried over via
    /// CSV — the ICS format is the lossless path.
    /// </summary>
    IReadOnlyList<AccountTask> ImportCsv(string content);
}
