using System.Security.Cryptography;
using System.Text;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.ContentProcessing;

public sealed partial class MailContentProcessor : IMailContentProcessor
{
    private readonly IHtmlContentSanitizer _htmlSanitizer;
    private readonly MailContentProcessingOptions _options;

    public MailContentProcessor(
        IHtmlContentSanitizer htmlSanitizer,
        MailContentProcessingOptions? options = null)
    {
        _htmlSanitizer = htmlSanitizer;
        _options = options ?? new MailContentProcessingOptions();
    }

    public MailContentProcessor(
        IHtmlContentSanitizer htmlSanitizer,
        IVisibleTextExtractor _,
        MailContentProcessingOptions? options = null)
        : this(htmlSanitizer, options)
    {
    }

    public PreparedMailContent Prepare(
        IReadOnlyList<MailAddress> from,
        string subject,
        MailBodyContent body,
        MailContentProfile profile)
    {
        ArgumentNullException.ThrowIfNull(from);
        ArgumentNullException.ThrowIfNull(body);
        ArgumentNullException.ThrowIfNull(profile);
        profile.Validate();

        // Addresses that format to empty are dropped, so an all-empty list gives an empty sender
        // rather than stray commas.
        var sender = string.Join(", ", from.Select(FormatAddress).Where(text => text.Length > 0));
        var normalizedSubject = MailTextNormalizer.NormalizeHeader(subject);
        var sanitizedBody = body.Format == MailBodyFormat.Html
            ? _htmlSanitizer.Sanitize(body.Content ?? string.Empty, _options.MaxInputCharacters)
            : new SanitizedMailBody(MailTextNormalizer.Normalize(body.Content), RemoveQuotedReplyAndFooter(MailTextNormalizer.Normalize(body.Content)));
        // Runs again even for plain text, so HTML bodies also lose textual reply headers and
        // sign-offs that had no container markup.
        var visibleText = RemoveQuotedReplyAndFooter(sanitizedBody.DequotedText);

        visibleText = RemoveUrls(MailTextNormalizer.Normalize(visibleText));

        var prefix = $"From: {sender}\nSubject: {normalizedSubject}\nBody: ";
        var prefixBytes = Encoding.UTF8.GetByteCount(prefix);
        // The prefix is never truncated; if it alone exceeds the limit there is no room for any
        // body and the call fails.
        if (prefixBytes > profile.MaxUtf8Bytes)
            throw new InvalidOperationException("From and Subject exceed the content byte limit.");

        // TrimEnd after cutting can make the body shorter than the byte budget, and also differ
        // from the untruncated text only by trailing space.
        var finalBody = TruncateUtf8(visibleText, profile.MaxUtf8Bytes - prefixBytes).TrimEnd();
        var wasTruncated = !string.Equals(finalBody, visibleText, StringComparison.Ordinal);
        var text = prefix + finalBody;
        // The version is hashed with the text so changing ContentVersion changes every hash even
        // for identical mail.
        var versionedText = $"v{profile.ContentVersion}\n{text}";
        var contentHash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(versionedText)));

        return new PreparedMailContent(
            From: sender,
            Subject: normalizedSubject,
            Body: finalBody,
            CanonicalText: text,
            ContentHash: contentHash,
            WasTruncated: wasTruncated);
    }

    public PreparedMailContent Prepare(
        string sender,
        string subject,
        MailBodyContent body,
        MailContentProfile profile)
    {
        // The bare sender string becomes an address with no display name, so it is formatted as
        // "<sender>".
        return Prepare([new MailAddress(sender, null)], subject, body, profile);
    }

    private static string TruncateUtf8(string text, int maximumBytes)
    {
        var usedBytes = 0;
        var usedCharacters = 0;
        foreach (var rune in text.EnumerateRunes())
        {
            // Stops at the first rune that does not fit, never splitting a multibyte sequence;
            // with a 5-byte budget "ab€c" keeps "ab" because "€" needs 3 bytes after 2 are used...
            // here 2+3=5 fits, so "ab€" is kept and "c" is dropped.
            if (rune.Utf8SequenceLength > maximumBytes - usedBytes)
                break;

            usedBytes += rune.Utf8SequenceLength;
            usedCharacters += rune.Utf16SequenceLength;
        }

        return usedCharacters == text.Length ? text : text[..usedCharacters];
    }

    private static string FormatAddress(MailAddress value)
    {
        // Angle brackets and spaces are trimmed so an address given as "<a@b>" is not wrapped
        // twice.
        var address = MailTextNormalizer.NormalizeHeader(value.Address).Trim('<', '>', ' ');
        if (address.Length == 0)
            return string.Empty;

        var name = MailTextNormalizer.NormalizeHeader(value.DisplayName);
        if (name.Length == 0)
            return $"<{address}>";

        // Backslashes are escaped before quotes, otherwise the backslash added for a quote would
        // itself be doubled.
        var escapedName = name.Replace("\\", "\\\\", StringComparison.Ordinal)
                              .Replace("\"", "\\\"", StringComparison.Ordinal);
        var requiresQuotes = escapedName.Any(character =>
            character is '"' or ',' or ':' or ';' or '<' or '>' or '@');
        return $"{(requiresQuotes ? $"\"{escapedName}\"" : escapedName)} <{address}>";
    }

    [System.Text.RegularExpressions.GeneratedRegex(@"(?i)\b(?:https?://|www\.)[^\s<>]+|\bmailto:[^\s<>]+")]
    private static partial System.Text.RegularExpressions.Regex Url();

    private static string RemoveUrls(string value)
    {
        return MailTextNormalizer.Normalize(Url().Replace(value, string.Empty));
    }

    [System.Text.RegularExpressions.GeneratedRegex(@"(?i)^(?:-{2,}\s*(?:original|forwarded) message\s*-{2,}|on .{0,240} wrote:|from:\s+.+|sent:\s+.+|to:\s+.+|subject:\s+.+)$")]
    private static partial System.Text.RegularExpressions.Regex QuotedReplySeparator();

    [System.Text.RegularExpressions.GeneratedRegex(@"(?i)^(?:--|sent from my |get outlook for|unsubscribe\b|manage (?:your )?preferences\b|confidentiality notice\b|best regards[,]?$|kind regards[,]?$|regards[,]?$)")]
    private static partial System.Text.RegularExpressions.Regex FooterSeparator();

    private static string RemoveQuotedReplyAndFooter(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        // Splits on line feed only; the text has already been normalized before reaching here.
        var lines = value.Split('\n');
        var keptLineCount = lines.Length;
        for (var index = 0; index < lines.Length; index++)
        {
            var line = lines[index].Trim();
            // A reply separator or quoted line cuts everything from it onward, even on the first
            // line, which can leave an empty body.
            if (QuotedReplySeparator().IsMatch(line) || line.StartsWith('>'))
            {
                keptLineCount = index;
                break;
            }

            // Footer phrases only count in the second half of the text; for 10 lines that is index
            // 5 onward, so an early "Regards" stays. A single-line text never checks footers.
            if (index >= Math.Max(1, lines.Length / 2) && FooterSeparator().IsMatch(line))
            {
                keptLineCount = index;
                break;
            }
        }

        return MailTextNormalizer.Normalize(string.Join('\n', lines.Take(keptLineCount)));
    }
}
