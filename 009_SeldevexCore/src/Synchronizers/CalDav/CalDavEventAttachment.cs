namespace Seldevex.Core.Synchronizers.CalDav;

/// <summary>
/// An ATTACH of a CalDAV event: its server id, name, type, size and, when the server sent it inline, its bytes.
/// </summary>
public sealed class CalDavEventAttachment
{
    public string RemoteAttachmentId { get; init; } = string.Empty;

    public string FileName { get; init; } = string.Empty;

    public string ContentType { get; init; } = string.Empty;

    public long Size { get; init; }

    public byte[] InlineData { get; init; }
}
