/*
 * Maps a file name or bare extension to an attachment category, a short uppercase label and a
 * 24-bit RGB accent color. Each public method first reduces its input to a lowercase extension
 * through GetExtension, so matching ignores case and blank input becomes an empty extension. The
 * color lookup handles office document families itself and otherwise reuses the category mapping,
 * so category and color stay in step for the shared types.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Helpers
{
    public static class AttachmentFileTypeHelper
    {
        /// <summary>
        /// Longer extensions are cut: "docx" stays "DOCX" while "xhtml" becomes "XHTM".
        /// </summary>
        private const int MaxExtensionLabelLength = 4;
        /// <summary>
        /// Gray fallback used for Other, None and unrecognized extensions.
        /// </summary>
        private const uint NeutralAccentColor = 0x6E6E73;

        /// <summary>
        /// This function returns attachment type based on the file extension.
        /// </summary>
        /// <param name="fileNameOrExtension">Filename with extension or extension that starts with a dot.</param>
        /// <returns>Recognized attachment type or MailAttachmentType.None.</returns>
        public static MailAttachmentType GetAttachmentType(string fileNameOrExtension)
        {
            string extension = GetExtension(fileNameOrExtension);
            // Blank input or a name with no dot, such as "readme", gives None rather than Other.
            if (extension.Length == 0)
                return MailAttachmentType.None;

            // Any other non-empty extension, for example ".docx", falls through to Other.
            return extension switch
            {
                ".exe" or ".com" or ".msi" or ".msix" or ".appx" or ".bat" or ".cmd" or ".scr" or ".ps1" or ".vbs" or ".jar" or ".apk" or ".dmg" or ".pkg" => MailAttachmentType.Executable,
                ".rar" => MailAttachmentType.RarArchive,
                ".zip" or ".7z" or ".tar" or ".gz" or ".tgz" or ".bz2" or ".xz" or ".cab" or ".iso" => MailAttachmentType.Archive,
                ".ogg" or ".oga" or ".opus" or ".mp3" or ".m4a" or ".wav" or ".wma" or ".aac" or ".alac" or ".flac" or ".aif" or ".aiff" or ".amr" or ".mid" or ".midi" or ".weba" => MailAttachmentType.Audio,
                ".mp4" or ".m4v" or ".mov" or ".wmv" or ".avi" or ".flv" or ".mkv" or ".webm" or ".mpg" or ".mpeg" or ".3gp" or ".3g2" or ".ogv" => MailAttachmentType.Video,
                ".pdf" => MailAttachmentType.PDF,
                ".htm" or ".html" or ".xhtml" or ".mht" or ".mhtml" => MailAttachmentType.HTML,
                ".png" or ".jpg" or ".jpeg" or ".jfif" or ".gif" or ".webp" or ".bmp" or ".tif" or ".tiff" or ".heic" or ".heif" or ".avif" or ".svg" or ".ico" => MailAttachmentType.Image,
                _ => MailAttachmentType.Other,
            };
        }

        /// <summary>
        /// Creates a compact uppercase file-type label for card UI.
        /// </summary>
        public static string GetExtensionLabel(string fileNameOrExtension)
        {
            // Blank input yields an empty label; the dot is removed before the length is measured,
            // so ".pptx" becomes "PPTX".
            string extension = GetExtension(fileNameOrExtension)
                .TrimStart('.')
                .ToUpperInvariant();

            if (extension.Length <= MaxExtensionLabelLength)
                return extension;

            return extension[..MaxExtensionLabelLength];
        }

        /// <summary>
        /// Returns a 24-bit RGB accent color for the given attachment file type.
        /// </summary>
        public static uint GetAccentColor(string fileNameOrExtension)
        {
            string extension = GetExtension(fileNameOrExtension);
            // Word, spreadsheet and presentation formats are matched here because
            // GetAttachmentType puts them under Other.
            if (extension is ".doc" or ".odt" or ".rtf" or ".docx" or ".docm")
                return 0x2B579A;

            if (extension is ".ods" or ".xls" or ".csv" or ".xlsx" or ".xlsm")
                return 0x217346;

            if (extension is ".odp" or ".ppt" or ".pptx" or ".pptm")
                return 0xB7472A;

            // The lowered extension can be passed back in because a leading dot makes GetExtension
            // take it unchanged.
            return GetAttachmentType(extension) switch
            {
                MailAttachmentType.PDF => 0xD13438,
                MailAttachmentType.Audio => 0x8764B8,
                MailAttachmentType.Video => 0xC239B3,
                MailAttachmentType.Image => 0x0078D4,
                MailAttachmentType.RarArchive or MailAttachmentType.Archive => 0x795548,
                MailAttachmentType.HTML => 0xCA5010,
                MailAttachmentType.Executable => 0x4A5459,
                _ => NeutralAccentColor
            };
        }

        /// <summary>
        /// Path.GetExtension keeps the dot and takes only the last segment, so "a.tar.gz" gives
        /// ".gz", which maps to Archive.
        /// </summary>
        private static string GetExtension(string fileNameOrExtension)
        {
            if (string.IsNullOrWhiteSpace(fileNameOrExtension)) return string.Empty;

            // Check if it's already an extension (starts with a dot).
            return (fileNameOrExtension.StartsWith('.') ? fileNameOrExtension : System.IO.Path.GetExtension(fileNameOrExtension)).ToLowerInvariant();
        }

    }
}
