using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Interfaces;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

public sealed partial class CalDavSynchronizationEngine : ICalDavSynchronizationEngine, ICalDavInvitationEngine
{
    /// <summary>
    /// Undoes a failed or rejected event write. With no earlier server copy, the entry created by
    /// the write is deleted; otherwise the earlier ICS content is written back over it.
    /// </summary>
    private async Task RollbackWriteAsync(MailAccount account, Guid calendarId, CalDavResourceSnapshot previous, CalDavResourceSnapshot written, CalendarItem existingItem, string uid, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(account);
        ArgumentNullException.ThrowIfNull(written);

        var (settings, calDavCalendar) = await ResolveWriteContextAsync(account, calendarId, cancellationToken).ConfigureAwait(false);

        // Holds the per-calendar lock so the restore cannot interleave with another write to the
        // same calendar.
        using (await CalDavConnection.LockCalendarAsync(calendarId, cancellationToken).ConfigureAwait(false))
        {
            if (previous is null)
            {
                // Passing the written ETag makes the delete apply only to the copy this write
                // produced.
                await _client.DeleteCalendarEventAsync(settings, written.ExactHref, written.ETag, cancellationToken).ConfigureAwait(false);
                return;
            }

            var request = new CalDavWriteRequest
            {
                RemoteEventId = existingItem?.RemoteEventId.GetProviderRemoteEventId() ?? uid,
                ExactHref = written.ExactHref,
                ETag = written.ETag,
                IcsContent = previous.IcsContent
            };

            var writeResult = await _client.UpsertCalendarEventAsync(settings, calDavCalendar, request, cancellationToken).ConfigureAwait(false);

            // Without a local item there is no snapshot to restore, so only the server copy is put
            // back.
            if (existingItem is null)
                return;

            // Reads the restored copy back so the saved href and ETag match what the server now
            // holds.
            var snapshot = await ReadBackWriteAsync(settings, writeResult, previous.IcsContent, cancellationToken).ConfigureAwait(false);
            await SaveSeriesSnapshotAsync(account, existingItem, snapshot.ExactHref, snapshot.ETag, snapshot.IcsContent).ConfigureAwait(false);
        }
    }
}
