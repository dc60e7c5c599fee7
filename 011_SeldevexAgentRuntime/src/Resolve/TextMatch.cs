using System.Globalization;
using System.Text;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// Message-backed ranking (Calendar-agent §11.3): the request itself decides.
/// </summary>
public static class TextMatch
{
    /// <summary>
    /// Lowercases, strips combining marks and trims; null or empty gives an empty string. Example:
    /// "İstanbul Café" becomes "istanbul cafe".
    /// </summary>
    public static string Fold(string text)
    {
        if (string.IsNullOrEmpty(text)) { return string.Empty; }

        // Fold dotted/dotless i before decomposition; Turkish authors type both accented and plain.
        var prepared = text.Replace('ı', 'i').Replace('İ', 'i').Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(prepared.Length);
        foreach (var c in prepared)
        {
            // FormD splits accented letters into base plus mark, so dropping marks leaves the
            // plain letter.
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(char.ToLowerInvariant(c));
            }
        }

        return builder.ToString().Trim();
    }

    /// <summary>
    /// Splits the folded text on any non-letter, non-digit run; punctuation never survives into a
    /// word.
    /// </summary>
    public static string[] Words(string text)
    {
        var folded = Fold(text);
        var words = new List<string>();
        var current = new StringBuilder();
        foreach (var ch in folded)
        {
            if (char.IsLetterOrDigit(ch)) { current.Append(ch); }
            else if (current.Length > 0) { words.Add(current.ToString()); current.Clear(); }
        }
        if (current.Length > 0) { words.Add(current.ToString()); }
        return words.ToArray();
    }

    /// <summary>Whitespace-free form used for quoted proof.</summary>
    public static string Key(string text) => string.Concat(Words(text));

    public static bool Quoted(string request, string text)
    {
        var needle = Key(text);
        // An empty key never counts as quoted, since every string contains the empty string.
        return needle.Length > 0 && Key(request).Contains(needle, StringComparison.Ordinal);
    }

    /// <summary>
    /// Ordered token-set score. The same token set scores 1; otherwise every query token must match a
    /// distinct candidate token, exactly or by prefix, for a partial score.
    /// </summary>
    public static double NameScore(string[] query, string[] name)
    {
        // Comparing as sorted sequences makes word order irrelevant but keeps duplicate counts.
        if (query.Length == 0 || name.Length == 0) { return 0; }
        if (query.Length == name.Length && query.OrderBy(x => x, StringComparer.Ordinal)
            .SequenceEqual(name.OrderBy(x => x, StringComparer.Ordinal)))
        {
            return 1;
        }

        var used = new bool[name.Length];
        foreach (var q in query)
        {
            var ok = false;
            for (var i = 0; i < name.Length; i++)
            {
                if (used[i]) { continue; }
                // Short query words need exact equality; a 3+ letter word may prefix a name word
                // ("proj" to "project"); a 5+ letter word may extend a 4+ letter name word.
                if (name[i] == q
                    || (q.Length >= 3 && name[i].StartsWith(q, StringComparison.Ordinal))
                    || (q.Length >= 5 && q.StartsWith(name[i], StringComparison.Ordinal) && name[i].Length >= 4))
                {
                    // Each name word is consumed once, so two query words cannot both claim the
                    // same one.
                    used[i] = true;
                    ok = true;
                    break;
                }
            }
            if (!ok) { return 0; }
        }

        // Any partial match scores a flat 0.6, below the 1 given to an identical set.
        return 0.6;
    }

    public static bool Same(string a, string b) => Fold(a) == Fold(b) && Fold(a).Length > 0;

    public static bool Contains(string name, string query)
    {
        var q = Fold(query);
        // Under three folded characters never counts, to keep one or two letters from matching
        // everything.
        return q.Length >= 3 && Fold(name).Contains(q, StringComparison.Ordinal);
    }

    public static string Domain(string address)
    {
        var at = address.LastIndexOf('@');
        // The last '@' is used; without one the whole input is treated as the domain.
        return at < 0 ? address.ToLowerInvariant() : address[(at + 1)..].ToLowerInvariant();
    }

    public static string LocalPart(string address)
    {
        var at = address.IndexOf('@');
        return at < 0 ? address : address[..at];
    }

    public static bool LooksLikeAddress(string text)
        => text is not null && text.Contains('@') && text.IndexOf('@') is var at && at > 0
           && text.IndexOf('.', at) > 0 && !text.Contains(' ');

    public static bool LooksLikeDomain(string text)
        => text is not null && !text.Contains('@') && !text.Contains(' ') && text.Contains('.') && !text.StartsWith('.') && !text.EndsWith('.');

    public static bool IsConcept(string value)
    {
        // Accepts only short plain-word phrases: letters, spaces, hyphens and apostrophes, with at
        // least one letter.
        if (string.IsNullOrWhiteSpace(value) || value.Length > 60) { return false; }
        if (value.Contains('@') || value.Contains('/') || value.Contains('<') || value.Contains('>') || value.Contains("http", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return value.All(ch => char.IsLetter(ch) || ch == ' ' || ch == '-' || ch == '\'') && value.Any(char.IsLetter);
    }
}
