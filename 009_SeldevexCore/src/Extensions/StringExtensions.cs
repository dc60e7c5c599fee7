using System;

namespace Seldevex.Core.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// A null source yields false rather than throwing.
    /// </summary>
    public static bool Contains(this string source, string toCheck, StringComparison comp) => source?.IndexOf(toCheck, comp) >= 0;

    /// <summary>
    /// Replaces the first occurrence of a string inside another string with a new string.
    /// </summary>
    /// <param name="text">The original string where we're doing the replacement.</param>
    /// <param name="search">The part of <paramref name="text"/> to be replaced.</param>
    /// <param name="replace">The string to replace the <paramref name="search"/> in <paramref name="text" />.</param>
    /// <returns>An updated copy of <paramref name="text" /> where the first occurrence of <paramref name="search"/> was replaced with <paramref name="replace"/>.</returns>
    public static string ReplaceFirst(this string text, string search, string replace)
    {
        // Ordinal search, so the matched span is exactly search.Length characters long.
        int pos = text.IndexOf(search, StringComparison.Ordinal);

        if (pos < 0) return text;

        // An empty search matches at position 0, so replace is prepended.
        return text[..pos] + replace + text[(pos + search.Length)..];
    }
}
