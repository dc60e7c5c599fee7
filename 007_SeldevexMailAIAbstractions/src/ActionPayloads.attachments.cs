namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Payload for <c>view_document</c>, mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record ViewDocumentActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>download_attachment</c>, mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record DownloadAttachmentActionPayload : BriefingActionPayload;
