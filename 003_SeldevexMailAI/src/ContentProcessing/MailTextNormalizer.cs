using System.Text;
using System.Text.RegularExpressions;

namespace Seldevex.Mail.AI.ContentProcessing;

/// <summary>Common normalization shared by all projection profiles.</summary>
internal static class MailTextNormalizer
{
    /// <summary>
    /// Header text is collapsed onto a single line.
    /// </summary>
    public static string NormalizeHeader(string value)
        => Normalize(value).Replace('\n', ' ').Trim();

    public static string Normalize(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // FormKC runs before filtering, so compatibility forms such as fullwidth letters are
        // folded to their plain forms first.
        var text = value.Normalize(NormalizationForm.FormKC);
        // The builder's capacity is based on the input length.
        var filtered = new StringBuilder(value.Length);
        foreach (var rune in text.EnumerateRunes())
        {
            var category = Rune.GetUnicodeCategory(rune);
            var unsafeFormatting = category is
                System.Globalization.UnicodeCategory.Control or
                System.Globalization.UnicodeCategory.Format or
                System.Globalization.UnicodeCategory.Surrogate or
                System.Globalization.UnicodeCategory.PrivateUse or
                System.Globalization.UnicodeCategory.OtherNotAssigned;

            if (!unsafeFormatting)
            {
                filtered.Append(rune.ToString());
                continue;
            }

            // Line breaks and tabs are Control characters, so they are handled here. A line break
            // is kept as it is (CRLF and CR become \n below), a tab becomes a space, and every
            // other unsafe character is dropped.
            if (rune.Value is '\n' or '\r') filtered.Append((char)rune.Value);
            else if (rune.Value == '\t') filtered.Append(' ');
        }

        var normalized = filtered.ToString().Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n');
        normalized = Regex.Replace(normalized, @"[\t\f\v \u00a0]+", " ");
        // Spaces next to a line break are removed so lines carry no leading or trailing space.
        normalized = Regex.Replace(normalized, @" *\n *", "\n");
        normalized = Regex.Replace(normalized, @"\n{3,}", "\n\n");
        return normalized.Trim();
    }
}
