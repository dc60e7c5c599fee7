/*
 * Contract for downloading one attachment of a calendar item, from a CalDAV account, to a local
 * file path.
 */
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Interfaces;

public interface ICalDavSynchronizationEngine
{
    Task DownloadAttachmentAsync(MailAccount account, CalendarItem item, CalendarAttachment attachment, string localFilePath, CancellationToken cancellationToken = default);
}
