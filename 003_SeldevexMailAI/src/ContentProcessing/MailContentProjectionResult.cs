using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.ContentProcessing;

public sealed class MailContentProjectionResult
{
    private readonly HtmlDocument _document;
    private readonly IReadOnlyList<MailContentSegmentBinding> _bindings;

    public MailContentProjection Projection { get; }

    internal MailContentProjectionResult(
        HtmlDocument document,
        MailContentProjection projection,
        IReadOnlyList<MailContentSegmentBinding> bindings)
    {
        _document = document;
        Projection = projection;
        _bindings = bindings;
    }

    public string ApplyTranslations(IReadOnlyDictionary<string, string> translations)
    {
        ValidateTranslations(translations);

        foreach (MailContentSegmentBinding binding in _bindings)
        {
            // Segments whose text is unchanged are skipped, so the node keeps its original inner
            // HTML rather than a rebuilt one.
            if (translations.TryGetValue(binding.Segment.Id, out string? translated) &&
                !string.Equals(translated, binding.Segment.Text, StringComparison.Ordinal))
            {
                binding.Node.InnerHtml = RenderTemplate(binding, translated, readerMode: false);
            }
        }

        // The document is mutated in place. Calling this a second time starts from HTML that
        // already holds the earlier translations.
        return _document.DocumentNode.InnerHtml.Trim();
    }

    public string RenderReaderHtml(
        IReadOnlyDictionary<string, string>? translations = null,
        string signatureLabel = "Signature",
        string quotedHistoryLabel = "Quoted history")
    {
        if (translations is not null)
            ValidateTranslations(translations);

        // Section order is fixed as main message, then signature, then quoted history. The last
        // two are folded into <details> and only appear when they have segments.
        StringBuilder builder = new("<article class=\"seldevex-reader\">");
        AppendSection(builder, MailContentSection.CurrentMessage, translations);
        AppendCollapsibleSection(builder, MailContentSection.Signature, signatureLabel, translations);
        AppendCollapsibleSection(builder, MailContentSection.QuotedHistory, quotedHistoryLabel, translations);
        builder.Append("</article>");
        return builder.ToString();
    }

    public void ValidateTranslations(IReadOnlyDictionary<string, string> translations)
    {
        ArgumentNullException.ThrowIfNull(translations);

        HashSet<string> expectedIds = Projection.Segments.Select(x => x.Id).ToHashSet(StringComparer.Ordinal);
        // The keys must match the source ids exactly. A missing, extra or renamed id rejects the
        // whole set before anything is written.
        if (!expectedIds.SetEquals(translations.Keys))
            throw new InvalidOperationException("Translation output does not contain the exact source segment id set.");

        foreach (MailContentSegmentBinding binding in _bindings.Where(x => expectedIds.Contains(x.Segment.Id)))
        {
            string translated = translations[binding.Segment.Id];
            if (string.IsNullOrWhiteSpace(translated))
                throw new InvalidOperationException($"Translation '{binding.Segment.Id}' is empty.");
            ValidateMarkers(binding, translated);
        }
    }

    private void AppendSection(
        StringBuilder builder,
        MailContentSection section,
        IReadOnlyDictionary<string, string>? translations)
    {
        foreach (MailContentSegmentBinding binding in _bindings.Where(x => x.Segment.Section == section))
        {
            string translated = translations is not null &&
                                translations.TryGetValue(binding.Segment.Id, out string? value)
                ? value
                : binding.Segment.Text;
            // Each segment gets its own block element, chosen by its kind. Any kind not listed
            // falls back to a paragraph.
            string tag = ReaderTag(binding.Segment.Kind);
            builder.Append('<').Append(tag).Append('>')
                .Append(RenderTemplate(binding, translated, readerMode: true))
                .Append("</").Append(tag).Append('>');
        }
    }

    private void AppendCollapsibleSection(
        StringBuilder builder,
        MailContentSection section,
        string label,
        IReadOnlyDictionary<string, string>? translations)
    {
        if (!_bindings.Any(x => x.Segment.Section == section))
            return;

        builder.Append("<details><summary>")
            .Append(HtmlText.Encode(label))
            .Append("</summary>");
        AppendSection(builder, section, translations);
        builder.Append("</details>");
    }

    private static string ReaderTag(MailContentSegmentKind kind)
    {
        return kind switch
        {
            MailContentSegmentKind.Heading => "h2",
            MailContentSegmentKind.Quote => "blockquote",
            MailContentSegmentKind.Code => "pre",
            _ => "p"
        };
    }

    private static string RenderTemplate(
        MailContentSegmentBinding binding,
        string template,
        bool readerMode)
    {
        // Checks again on every render, since RenderReaderHtml can reach this with the
        // untranslated source text and ApplyTranslations relies on the earlier check. The
        // InlineBindings lookup below needs every marker id to be known.
        ValidateMarkers(binding, template);
        StringBuilder builder = new();
        int cursor = 0;
        foreach (Match marker in Marker.Matches(template))
        {
            AppendEncodedText(builder, template[cursor..marker.Index]);
            string id = marker.Groups["id"].Value;
            bool close = marker.Groups["close"].Success;
            InlineBinding inline = binding.InlineBindings[id];
            if (inline.IsLiteral)
            {
                AppendEncodedText(builder, inline.Literal!);
            }
            else if (readerMode)
            {
                // In reader mode, an inline element not in the safe list is dropped, but its text
                // is kept. Both the opening and the closing tag are dropped, so the output stays
                // balanced.
                if (MailContentProjector.SafeReaderInlineElements.Contains(inline.Node!.Name))
                    builder.Append(close ? "</" + inline.Node.Name + ">" : BuildReaderOpeningTag(inline.Node));
            }
            else
            {
                builder.Append(close ? inline.ClosingTag : inline.OpeningTag);
            }
            cursor = marker.Index + marker.Length;
        }

        AppendEncodedText(builder, template[cursor..]);
        return builder.ToString();
    }

    private static string BuildReaderOpeningTag(HtmlNode node)
    {
        if (node.Name != "a")
            return "<" + node.Name + ">";

        // Only absolute http, https or mailto links keep their href. Relative links, javascript:
        // links and unparsable ones become a bare <a>.
        bool safeHref = Uri.TryCreate(node.GetAttributeValue("href", string.Empty), UriKind.Absolute, out Uri? uri) &&
                        uri.Scheme is "http" or "https" or "mailto";
        return safeHref
            ? "<a href=\"" + HtmlText.EncodeAttribute(uri!.ToString()) + "\">"
            : "<a>";
    }

    private static void AppendEncodedText(StringBuilder builder, string text)
    {
        // Text is encoded before newlines are turned into <br>, so the inserted tags are never
        // escaped.
        builder.Append(HtmlText.Encode(text).Replace("\n", "<br>", StringComparison.Ordinal));
    }

    private static void ValidateMarkers(MailContentSegmentBinding binding, string translated)
    {
        // Comparing sorted marker lists checks the multiset: each marker must appear exactly as
        // often as in the source. Order is checked separately below, so translators may reorder
        // whole spans. For example, "⟦i1⟧a⟦/i1⟧ ⟦i2⟧b⟦/i2⟧" may become "⟦i2⟧b⟦/i2⟧ ⟦i1⟧a⟦/i1⟧".
        string[] expected = Marker.Matches(binding.Segment.Text).Select(x => x.Value).Order(StringComparer.Ordinal).ToArray();
        string[] actual = Marker.Matches(translated).Select(x => x.Value).Order(StringComparer.Ordinal).ToArray();
        if (!expected.SequenceEqual(actual, StringComparer.Ordinal))
            throw new InvalidOperationException($"Translation '{binding.Segment.Id}' changed protected markers.");

        Stack<string> stack = new();
        foreach (Match match in Marker.Matches(translated))
        {
            string id = match.Groups["id"].Value;
            if (!binding.InlineBindings.TryGetValue(id, out InlineBinding? inline))
                throw new InvalidOperationException($"Translation '{binding.Segment.Id}' introduced an unknown marker.");
            // Literal markers stand alone and have no closing partner, so they stay out of the
            // nesting stack.
            if (inline.IsLiteral)
                continue;

            // Opening and closing markers must nest properly. "⟦i1⟧⟦i2⟧x⟦/i1⟧⟦/i2⟧" fails here
            // even though the multiset matches, because rendering it would produce overlapping
            // HTML tags.
            if (!match.Groups["close"].Success)
                stack.Push(id);
            else if (stack.Count == 0 || stack.Pop() != id)
                throw new InvalidOperationException($"Translation '{binding.Segment.Id}' contains unbalanced inline markers.");
        }
        if (stack.Count != 0)
            throw new InvalidOperationException($"Translation '{binding.Segment.Id}' contains unbalanced inline markers.");
    }

    /// <summary>
    /// Matches inline markers such as ⟦i3⟧ (opening or literal) and ⟦/i3⟧ (closing). The id is "i"
    /// or "p" followed by digits, and the same regex is used for both source and translated text,
    /// so they always tokenize the same way.
    /// </summary>
    private static readonly Regex Marker = new("⟦(?<close>/)?(?<id>[ip]\\d+)⟧", RegexOptions.Compiled);
}
