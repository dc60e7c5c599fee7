using System.Text;

namespace Seldevex.Mail.AI.ContentProcessing;

internal static class HtmlText
{
    public static string Encode(string text)
    {
        return Escape(text, quote: false);
    }

    public static string EncodeAttribute(string value)
    {
        return Escape(value, quote: true);
    }

    public static string QuoteRawAttribute(string rawValue)
    {
        return rawValue.Replace("\"", "&quot;", StringComparison.Ordinal);
    }

    private static string Escape(string text, bool quote)
    {
        // Fast path returns the same instance when nothing needs escaping, avoiding a builder
        // allocation.
        if (text.AsSpan().IndexOfAny(quote ? "&<>\"" : "&<>") < 0)
        {
            return text;
        }

        // The extra 16 characters leave room for a few entity expansions before the builder grows.
        var builder = new StringBuilder(text.Length + 16);
        foreach (var character in text)
        {
            switch (character)
            {
                case '&':
                    builder.Append("&amp;");
                    break;
                case '<':
                    builder.Append("&lt;");
                    break;
                case '>':
                    builder.Append("&gt;");
                    break;
                // Double quotes are escaped only for attribute values; in text content they pass
                // through unchanged.
                case '"' when quote:
                    builder.Append("&quot;");
                    break;
                default:
                    builder.Append(character);
                    break;
            }
        }

        return builder.ToString();
    }
}
