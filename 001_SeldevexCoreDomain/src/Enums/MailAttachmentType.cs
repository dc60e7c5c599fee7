/*
 * File classes of a mail attachment; None is the default value.
 */
namespace Seldevex.Core.Domain.Enums;

public enum MailAttachmentType
{
    None,
    Executable,
    RarArchive,
    Archive,
    Audio,
    Video,
    PDF,
    HTML,
    Image,
    Other,
}
