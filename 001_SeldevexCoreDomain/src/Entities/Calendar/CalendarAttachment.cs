/*
 * Describes a file attached to a calendar item, linked by CalendarItemId; IsDownloaded and
 * LocalFilePath record whether and where a copy is on disk.
 */
namespace Seldevex.Core.Domain.Entities.Calendar;

public class CalendarAttachment
{
    public Guid Id { get; set; }
    public Guid CalendarItemId { get; set; }
    public string RemoteAttachmentId { get; set; }
    public string FileName { get; set; }
    public long Size { get; set; }
    public string ContentType { get; set; }
    public bool IsDownloaded { get; set; }
    public string LocalFilePath { get; set; }
    public DateTimeOffset LastModified { get; set; }
}
