/*
 * Rewrites HTML so inline image data URIs become MIME linked resources referenced by "cid:", then
 * stores the HTML and a plain-text preview on a MimeKit BodyBuilder. SetHtmlBody visits each img,
 * decodes its src with TryParseImageDataUri (which relies on PercentDecode and WriteUtf8), and
 * names each part from sanitized alt text or a numbered fallback. Content IDs are cached by the
 * raw src string so repeated images share one part. A src that is not an image data URI, or fails
 * to decode, keeps its original value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using MimeKit;
using MimeKit.Utils;
using Seldevex.Services.Extensions;

namespace Seldevex.Core.Extensions;

public static class MimeExtensions
{
    /// <summary>
    /// Limit on the alt-derived name before the extension is appended.
    /// </summary>
    private const int MaximumImageFileNameLength = 100;

    /// <summary>
    /// Extracts base64 images from the given <paramref name="bodyBuilder"/> and
    /// converts them into embedded linked resources where the HTML code is updated
    /// to refer to the linked resource.
    /// </summary>
    /// <returns>The body builder.</returns>
    public static BodyBuilder SetHtmlBody(this BodyBuilder bodyBuilder, string htmlContent)
    {
        // Null or empty HTML returns the builder unchanged, keeping any earlier HtmlBody and
        // TextBody.
        if (string.IsNullOrEmpty(htmlContent))
            return bodyBuilder;

        var document = new HtmlDocument();
        document.LoadHtml(htmlContent);

        var imgs = document.DocumentNode.SelectNodes("//img");
        if (imgs is not null)
        {
            Dictionary<string, string> cids = new(StringComparer.Ordinal);
            int imageIndex = 0;

            foreach (var img in imgs)
            {
                var url = img.GetAttributeValue("src", string.Empty);
                if (string.IsNullOrEmpty(url)) continue;

                // An identical src reuses the first part's content ID, so one image is attached
                // once. The match is ordinal on the raw attribute, so differently encoded copies
                // of the same bytes become separate parts.
                if (cids.TryGetValue(url, out string existingCid))
                {
                    img.SetAttributeValue("src", "cid:" + existingCid);
                    continue;
                }

                // The attribute value is de-entitized before parsing so HTML entities inside the
                // URI are resolved.
                if (TryParseImageDataUri(HtmlEntity.DeEntitize(url), out var mediaSubtype, out var data))
                {
                    var extension = GetImageFileExtension(mediaSubtype);
                    var fileName = CreateImageFileName(
                        HtmlEntity.DeEntitize(img.GetAttributeValue("alt", string.Empty)),
                        extension);

                    if (fileName is null)
                    {
                        // The counter advances only when a fallback name is needed, so the first
                        // two unnamed PNGs become image001.png and image002.png, whatever named
                        // images lie between them.
                        imageIndex++;
                        fileName = $"image{imageIndex:000}.{extension}";
                    }

                    // GenerateMessageId supplies a unique content ID, and the decoded bytes are
                    // sent as an inline part with base64 transfer encoding.
                    var linked = new MimePart("image", mediaSubtype)
                    {
                        ContentId = MimeUtils.GenerateMessageId(),
                        Content = new MimeContent(new MemoryStream(data), ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition("inline") { FileName = fileName },
                        ContentTransferEncoding = ContentEncoding.Base64
                    };
                    // The file name is set on both Content-Disposition and the Content-Type name
                    // parameter.
                    linked.ContentType.Name = fileName;

                    bodyBuilder.LinkedResources.Add(linked);

                    cids[url] = linked.ContentId;

                    img.SetAttributeValue("src", "cid:" + linked.ContentId);
                }
            }
        }

        // The whole body is replaced by the re-serialized document, even when no img was
        // rewritten.
        bodyBuilder.HtmlBody =  document.DocumentNode.InnerHtml;

        if (!string.IsNullOrEmpty(bodyBuilder.HtmlBody))
        {
            bodyBuilder.TextBody = bodyBuilder.HtmlBody.GetPreviewText();
        }

        return bodyBuilder;
    }

    /// <summary>
    /// Maps a subtype to a file extension, case-insensitively: "JPEG" gives "jpg", "png" stays
    /// "png", and null or empty gives "bin".
    /// </summary>
    public static string GetImageFileExtension(string mediaSubtype)
        => mediaSubtype?.ToLowerInvariant() switch
        {
            "jpeg" or "pjpeg" => "jpg",
            "svg+xml" => "svg",
            "x-icon" or "vnd.microsoft.icon" => "ico",
            "" or null => "bin",
            var subtype => subtype
        };

    private static string CreateImageFileName(string alt, string extension)
    {
        // Null tells the caller to use the numbered fallback name.
        if (string.IsNullOrWhiteSpace(alt)) return null;

        // Never trust alt text as a path.
        var sanitized = new StringBuilder(alt.Length);
        foreach (var ch in alt)
        {
            // Drops control characters and characters reserved in Windows file names.
            if (char.IsControl(ch) || ch is '"' or '*' or '/' or ':' or '<' or '>' or '?' or '\\' or '|')
                continue;

            sanitized.Append(ch);
        }

        var fileName = sanitized.ToString().Trim().TrimEnd('.').Trim();
        var extensionSuffix = $".{extension}";

        // Strips an extension the alt text already carries to avoid doubling it: alt "photo.jpeg"
        // with extension "jpg" becomes "photo", then "photo.jpg".
        if (fileName.EndsWith(extensionSuffix, StringComparison.OrdinalIgnoreCase))
            fileName = fileName[..^extensionSuffix.Length].TrimEnd('.').Trim();
        else if (extension == "jpg" && fileName.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
            fileName = fileName[..^".jpeg".Length].TrimEnd('.').Trim();

        if (fileName.Length > MaximumImageFileNameLength)
        {
            fileName = fileName[..MaximumImageFileNameLength];
            // Cutting at the limit can split a surrogate pair, so a dangling high surrogate is
            // removed.
            if (char.IsHighSurrogate(fileName[^1])) fileName = fileName[..^1];
            fileName = fileName.TrimEnd('.').Trim();
        }

        // Alt text made only of removed characters, dots or spaces yields null.
        return fileName.Length > 0 ? fileName + extensionSuffix : null;
    }

    private static bool TryParseImageDataUri(
        string uri,
        [NotNullWhen(true)] out string mediaSubtype,
        [NotNullWhen(true)] out byte[] data)
    {
        mediaSubtype = null;
        data = null;

        if (string.IsNullOrEmpty(uri)) return false;

        uri = uri.Trim();

        // A data URI carries the payload inline, so there is nothing to fetch.
        if (!uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase)) return false;

        var commaIndex = uri.IndexOf(',');

        // The comma separates the media type declaration from the payload.
        if (commaIndex < 0) return false;

        // Skips the five characters of "data:" and splits the header on ';', so
        // "data:image/png;base64,..." gives ["image/png", "base64"].
        var declaration = uri.Substring(5, commaIndex - 5).Split(';');

        // Only images are converted. Malformed URIs simply keep
        // their original reference instead of aborting message composition.
        var mediaType = declaration[0].Trim().ToLowerInvariant();
        if (!mediaType.StartsWith("image/", StringComparison.Ordinal)) return false;

        var subtype = mediaType.Substring("image/".Length);
        // The subtype becomes part of the Content-Type, so anything outside the token characters
        // rejects the URI.
        if (subtype.Length == 0 || !IsMimeToken(subtype)) return false;

        // `data:image/png,<percent-encoded bytes>` is valid when base64 is absent.
        var isBase64 = false;
        for (var i = 1; i < declaration.Length; i++)
        {
            if (declaration[i].Trim().Equals("base64", StringComparison.OrdinalIgnoreCase))
                isBase64 = true;
        }

        var payload = uri.Substring(commaIndex + 1);

        try
        {
            byte[] content;

            if (isBase64)
            {
                // The payload may be percent-encoded on top of base64.
                // Decode that layer first; unescaped payloads are used as they are.
                content = Convert.FromBase64String(payload.IndexOf('%') < 0
                    ? payload
                    : Encoding.Latin1.GetString(PercentDecode(payload)));
            }
            else
            {
                content = PercentDecode(payload);
            }

            // An empty payload is rejected so no zero-byte part is attached.
            if (content.Length == 0) return false;

            mediaSubtype = subtype;
            data = content;
            return true;
        }
        catch (FormatException)
        {
            // Bad base64 or a bad percent escape leaves the img with its original src.
            return false;
        }
    }

    private static bool IsMimeToken(string value)
    {
        foreach (var ch in value)
        {
            // Only lowercase letters are accepted because the caller has already lowercased the
            // subtype.
            var isAllowed = ch is >= 'a' and <= 'z' or >= '0' and <= '9'
                or '!' or '#' or '$' or '&' or '-' or '^' or '_' or '.' or '+';

            if (!isAllowed) return false;
        }

        return true;
    }

    private static byte[] PercentDecode(string value)
    {
        // Without escapes, the whole string is returned as its UTF-8 bytes.
        if (value.IndexOf('%') < 0) return Encoding.UTF8.GetBytes(value);

        using var output = new MemoryStream(value.Length);

        var segmentStart = 0;
        for (var index = 0; index < value.Length; index++)
        {
            if (value[index] != '%') continue;

            // Each '%' must be followed by two hex digits, so a trailing "%4" throws.
            if (index + 2 >= value.Length ||
                !Uri.IsHexDigit(value[index + 1]) ||
                !Uri.IsHexDigit(value[index + 2]))
            {
                throw new FormatException("Invalid percent-encoding in data URI.");
            }

            // Literal text since the last escape is written as UTF-8, then the escape as one raw
            // byte: "a%20b" yields bytes 61 20 62.
            WriteUtf8(output, value, segmentStart, index - segmentStart);
            output.WriteByte(Convert.FromHexString(value.AsSpan(index + 1, 2))[0]);

            // Steps past both hex digits; the next literal segment starts after them.
            index += 2;
            segmentStart = index + 1;
        }

        // Writes any literal text after the last escape.
        WriteUtf8(output, value, segmentStart, value.Length - segmentStart);

        return output.ToArray();
    }

    private static void WriteUtf8(Stream output, string value, int start, int length)
    {
        if (length <= 0) return;

        var bytes = Encoding.UTF8.GetBytes(value.Substring(start, length));
        output.Write(bytes, 0, bytes.Length);
    }
}
