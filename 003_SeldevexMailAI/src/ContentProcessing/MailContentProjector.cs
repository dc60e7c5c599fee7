using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.ContentProcessing;

/// <summary>
/// Converts mail HTML to static readable text without executing embedded code or fetching resources.
/// </summary>
public sealed partial class MailContentProjector : IMailContentProjector
{
    public const string ProjectionVersion = "mail-content-v2";

    private static readonly HashSet<string> DroppedElements =
    [
        "applet", "audio", "button", "canvas", "embed", "form", "frame", "frameset",
        "head", "iframe", "img", "input", "link", "map", "meta", "noscript", "object",
        "option", "picture", "script", "select", "source", "style", "svg", "template",
        "textarea", "track", "video",
    ];

    private static readonly HashSet<string> BlockElements =
    [
        "address", "article", "aside", "blockquote", "dd", "div", "dl", "dt", "figcaption",
        "figure", "footer", "h1", "h2", "h3", "h4", "h5", "h6", "header", "li", "main",
        "nav", "p", "pre", "section", "td", "th",
    ];

    private static readonly HashSet<string> ProtectedInlineElements =
    [
        "a", "b", "code", "em", "i", "kbd", "mark", "s", "small", "span",
        "strong", "sub", "sup", "u",
    ];

    internal static readonly HashSet<string> SafeReaderInlineElements =
    [
        "a", "b", "code", "em", "i", "kbd", "mark", "s", "small", "strong", "sub", "sup", "u",
    ];

    private static readonly string[] QuotedContainerMarkers =
    [
        "gmail_quote", "gmail_extra", "yahoo_quoted", "protonmail_quote", "moz-cite-prefix",
        "moz-forward-container", "outlookmessageheader", "replyForwardMsg", "skype_c2c_menu_container",
    ];

    public MailContentProjectionResult Project(
        string html,
        MailContentProjectionProfile profile,
        int maxInputCharacters = 1_000_000)
    {
        ArgumentNullException.ThrowIfNull(html);
        // The length limit is checked before parsing so oversized input is never parsed. A length
        // equal to the limit is accepted.
        if (html.Length > maxInputCharacters)
        {
            throw new ArgumentOutOfRangeException(nameof(html), "HTML input exceeds the configured limit.");
        }

        var document = new HtmlDocument
        {
            OptionFixNestedTags = true,
            OptionAutoCloseOnEnd = true,
        };
        document.LoadHtml(html);

        // KnowledgeBase keeps dropped and hidden nodes in the returned document. CollectSegments
        // still skips them, so they never reach the segments.
        if (profile != MailContentProjectionProfile.KnowledgeBase)
        {
            RemoveDroppedAndHiddenNodes(document.DocumentNode);
        }

        var bindings = new List<MailContentSegmentBinding>();
        var state = new ProjectionState();
        CollectSegments(document.DocumentNode, MailContentSection.CurrentMessage, bindings, state);

        // Segments are filtered by profile, but bindings keeps every segment, including quoted and
        // signature ones.
        var segments = bindings
            .Where(binding => IncludesSection(profile, binding.Segment.Section))
            .Select(binding => binding.Segment)
            .ToArray();

        // Markers are stripped so the raw text and the hash see plain text only.
        var rawText = MailTextNormalizer.Normalize(
            string.Join(Environment.NewLine, segments.Select(x => StripMarkers(x.Text))));

        if (profile == MailContentProjectionProfile.SemanticPreview && rawText.Length > 500)
        {
            rawText = rawText[..500].TrimEnd();
        }

        // The version and profile are part of the hashed input, so equal text under different
        // profiles gives different hashes. Change ProjectionVersion whenever the output format
        // changes, so stored hashes stop matching.
        var contentHash = Convert.ToHexString(SHA256.HashData(
                Encoding.UTF8.GetBytes($"{ProjectionVersion}\n{profile}\n{rawText}")))
            .ToLowerInvariant();

        var projection = new MailContentProjection(
            ProjectionVersion,
            profile,
            segments,
            rawText,
            contentHash);

        return new MailContentProjectionResult(document, projection, bindings);
    }

    /// <summary>
    /// ReaderPreExplanation, KnowledgeBase and Summary keep every section. Any other profile keeps
    /// the current message only.
    /// </summary>
    private static bool IncludesSection(MailContentProjectionProfile profile, MailContentSection section)
        => profile is MailContentProjectionProfile.ReaderPreExplanation or MailContentProjectionProfile.KnowledgeBase or MailContentProjectionProfile.Summary ||
           section is MailContentSection.CurrentMessage;

    private static void RemoveDroppedAndHiddenNodes(HtmlNode node)
    {
        // The children are copied first because Remove changes ChildNodes during the loop.
        foreach (var child in node.ChildNodes.ToArray())
        {
            if (child.NodeType == HtmlNodeType.Comment ||
                (child.NodeType == HtmlNodeType.Element &&
                 (DroppedElements.Contains(child.Name) || IsHidden(child))))
            {
                child.Remove();
                continue;
            }

            RemoveDroppedAndHiddenNodes(child);
        }
    }

    private static void CollectSegments(
        HtmlNode node,
        MailContentSection inheritedSection,
        List<MailContentSegmentBinding> bindings,
        ProjectionState state)
    {
        // Comment and text nodes are skipped here. Text only reaches a segment through an inline
        // run of its parent.
        if (node.NodeType > HtmlNodeType.Element || (node.NodeType == HtmlNodeType.Element &&
                                                    (DroppedElements.Contains(node.Name) || IsHidden(node))))
        {
            return;
        }

        // A section is inherited downward, so everything under a quoted or signature container
        // keeps that section.
        var section = ResolveSection(node, inheritedSection);
        if (node.NodeType == HtmlNodeType.Element && IsLeafSemanticBlock(node))
        {
            var binding = CreateBinding(node, section, state);
            if (binding is not null)
            {
                bindings.Add(binding);
            }

            return;
        }

        // A container can contain several direct inline text runs. Wrap each run instead of
        // wrapping the container itself.
        var inlineRun = new List<HtmlNode>();
        // The children are copied first because FlushInlineRun moves them into a new wrapper
        // element.
        foreach (var child in node.ChildNodes.ToArray())
        {
            if (child.NodeType == HtmlNodeType.Element &&
                (DroppedElements.Contains(child.Name) || IsHidden(child)))
            {
                // A dropped or hidden child ends the current run, so text on either side of it
                // becomes separate segments.
                FlushInlineRun(node, inlineRun, section, bindings, state);
                continue;
            }

            if (ContainsSemanticBlock(child))
            {
                FlushInlineRun(node, inlineRun, section, bindings, state);
                CollectSegments(child, section, bindings, state);
                continue;
            }

            inlineRun.Add(child);
        }

        FlushInlineRun(node, inlineRun, section, bindings, state);

        // If no segment was found anywhere, the whole document is bound as a single segment.
        if (node.NodeType == HtmlNodeType.Document && bindings.Count == 0)
        {
            var binding = CreateBinding(node, section, state);
            if (binding is not null)
            {
                bindings.Add(binding);
            }
        }
    }

    private static bool ContainsSemanticBlock(HtmlNode node)
        => node.NodeType == HtmlNodeType.Element &&
           (BlockElements.Contains(node.Name) || node.Descendants().Any(descendant => BlockElements.Contains(descendant.Name)));

    private static void FlushInlineRun(
        HtmlNode parent,
        List<HtmlNode> nodes,
        MailContentSection section,
        List<MailContentSegmentBinding> bindings,
        ProjectionState state)
    {
        // An empty run is not flushed.
        if (nodes.Count == 0)
        {
            return;
        }

        // A run that is only whitespace gets no wrapper and leaves the document unchanged.
        if (nodes.All(node => string.IsNullOrWhiteSpace(HtmlEntity.DeEntitize(node.InnerText))))
        {
            nodes.Clear();
            return;
        }

        var first = nodes[0];
        // The run is wrapped in a span inserted before its first node, so the text keeps its
        // position in the returned document.
        var wrapper = parent.OwnerDocument.CreateElement("span");
        parent.InsertBefore(wrapper, first);
        foreach (var node in nodes)
        {
            node.Remove();
            wrapper.AppendChild(node);
        }

        nodes.Clear();
        var binding = CreateBinding(wrapper, section, state);
        if (binding is null)
        {
            foreach (var node in wrapper.ChildNodes.ToArray())
            {
                node.Remove();
                parent.InsertBefore(node, wrapper);
            }

            wrapper.Remove();
            return;
        }

        bindings.Add(binding);
    }

    private static bool IsLeafSemanticBlock(HtmlNode node)
        => BlockElements.Contains(node.Name) &&
           !node.Descendants().Any(descendant => !ReferenceEquals(descendant, node) && BlockElements.Contains(descendant.Name));

    private static MailContentSegmentBinding? CreateBinding(
        HtmlNode node,
        MailContentSection section,
        ProjectionState state)
    {
        var bindings = new Dictionary<string, InlineBinding>(StringComparer.Ordinal);
        var template = BuildTemplate(node, bindings, state);
        // Literals are protected after the inline markers are written. The URL pattern excludes ⟦
        // and ⟧, so a link cannot absorb a marker.
        template = ProtectLiterals(template, bindings, state);
        template = NormalizeTemplate(template);

        // A segment whose text is empty once markers are removed produces no binding.
        if (string.IsNullOrWhiteSpace(StripMarkers(template)))
        {
            return null;
        }

        // Only body segments whose text starts with a "--" line become Signature. Under non-reader
        // profiles such a segment is then filtered out.
        if (section == MailContentSection.CurrentMessage && SignatureDelimiter().IsMatch(StripMarkers(template)))
        {
            section = MailContentSection.Signature;
        }

        // Ids look like s000001. Past six digits the number simply grows longer.
        var segment = new MailContentSegment(
            $"s{++state.SegmentIndex:000000}",
            section,
            ResolveKind(node, section),
            template);

        return new MailContentSegmentBinding(segment, node, bindings);
    }

    private static string BuildTemplate(
        HtmlNode root,
        Dictionary<string, InlineBinding> bindings,
        ProjectionState state)
    {
        var builder = new StringBuilder();
        foreach (var child in root.ChildNodes)
        {
            AppendTemplateNode(child, builder, bindings, state);
        }

        return builder.ToString();
    }

    private static void AppendTemplateNode(
        HtmlNode node,
        StringBuilder builder,
        Dictionary<string, InlineBinding> bindings,
        ProjectionState state)
    {
        if (node.NodeType == HtmlNodeType.Text)
        {
            builder.Append(HtmlEntity.DeEntitize(node.InnerText));
            return;
        }

        if (node.NodeType != HtmlNodeType.Element)
        {
            return;
        }

        if (node.Name == "br")
        {
            builder.AppendLine();
            return;
        }

        if (DroppedElements.Contains(node.Name) || IsHidden(node))
        {
            return;
        }

        // Elements outside the protected set are flattened to their text with no marker. The root
        // itself is never tokenized, so a wrapper span adds no marker.
        if (!ProtectedInlineElements.Contains(node.Name))
        {
            foreach (var child in node.ChildNodes)
            {
                AppendTemplateNode(child, builder, bindings, state);
            }

            return;
        }

        // The counters live in ProjectionState, so tokens are unique across all segments of one
        // projection, not only within one segment.
        var token = $"i{++state.InlineIndex}";
        bindings[token] = InlineBinding.ForElement(node);
        builder.Append('⟦').Append(token).Append('⟧');
        foreach (var child in node.ChildNodes)
        {
            AppendTemplateNode(child, builder, bindings, state);
        }

        builder.Append("⟦/").Append(token).Append('⟧');
    }

    private static string ProtectLiterals(
        string template,
        Dictionary<string, InlineBinding> bindings,
        ProjectionState state)
        => ProtectedLiteral().Replace(template, match =>
        {
            var token = $"p{++state.ProtectedIndex}";
            bindings[token] = InlineBinding.ForLiteral(match.Value);
            return $"⟦{token}⟧";
        });

    private static string NormalizeTemplate(string value)
    {
        var normalized = value.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n');
        normalized = HorizontalWhitespace().Replace(normalized, " ");
        normalized = ExcessLineBreaks().Replace(normalized, "\n\n");
        return normalized.Trim();
    }

    internal static string StripMarkers(string value)
        => MailTextNormalizer.Normalize(AnyMarker().Replace(value ?? string.Empty, string.Empty));

    private static MailContentSection ResolveSection(HtmlNode node, MailContentSection inherited)
    {
        // A non-body section is final. Nested markers cannot change it back to body or switch it
        // between quoted and signature.
        if (inherited != MailContentSection.CurrentMessage)
        {
            return inherited;
        }

        if (node.Name.Equals("blockquote", StringComparison.OrdinalIgnoreCase) || HasMarker(node, QuotedContainerMarkers))
        {
            return MailContentSection.QuotedHistory;
        }

        return HasMarker(node, ["signature", "mail-signature", "gmail_signature", "protonmail_signature"])
            ? MailContentSection.Signature
            : inherited;
    }

    private static bool HasMarker(HtmlNode node, IReadOnlyList<string> markers)
    {
        // The id and class are joined, so a marker can match in either. The match is a substring
        // test: "signature" also matches "nosignature".
        var marker = $"{node.GetAttributeValue("id", string.Empty)} {node.GetAttributeValue("class", string.Empty)}";
        return markers.Any(value => marker.Contains(value, StringComparison.OrdinalIgnoreCase));
    }

    private static MailContentSegmentKind ResolveKind(HtmlNode node, MailContentSection section)
    {
        if (section == MailContentSection.Signature) return MailContentSegmentKind.Signature;
        if (section == MailContentSection.QuotedHistory) return MailContentSegmentKind.Quote;
        return node.Name.ToLowerInvariant() switch
        {
            "h1" or "h2" or "h3" or "h4" or "h5" or "h6" => MailContentSegmentKind.Heading,
            "li" => MailContentSegmentKind.ListItem,
            "blockquote" => MailContentSegmentKind.Quote,
            "td" or "th" => MailContentSegmentKind.TableCell,
            "pre" or "code" => MailContentSegmentKind.Code,
            _ => MailContentSegmentKind.Paragraph,
        };
    }

    private static bool IsHidden(HtmlNode node)
    {
        if (node.Attributes["hidden"] is not null ||
            node.GetAttributeValue("aria-hidden", string.Empty).Equals("true", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var style = node.GetAttributeValue("style", string.Empty);
        if (HiddenStyle().IsMatch(style))
        {
            return true;
        }

        // Mail commonly uses these hidden classes for browser previews or trackers.
        var marker = $"{node.GetAttributeValue("id", string.Empty)} {node.GetAttributeValue("class", string.Empty)}";
        return HiddenMarker().IsMatch(marker);
    }

    /// <summary>
    /// opacity must be followed by ;, whitespace or the end of the style, so opacity:0.5 does not
    /// count as hidden.
    /// </summary>
    [GeneratedRegex(@"(?:display\s*:\s*none|visibility\s*:\s*hidden|opacity\s*:\s*0(?:[;\s]|$))", RegexOptions.IgnoreCase)]
    private static partial Regex HiddenStyle();

    /// <summary>
    /// A word must be bounded by start, end, whitespace, _ or -. So "preview-text" matches and
    /// "previews" does not.
    /// </summary>
    [GeneratedRegex(@"(?:^|[\s_-])(?:hidden|preheader|preview|tracking|tracker|pixel)(?:$|[\s_-])", RegexOptions.IgnoreCase)]
    private static partial Regex HiddenMarker();

    [GeneratedRegex(@"(?:\{\{[^{}\r\n]+\}\}|%[A-Za-z][A-Za-z0-9_.-]*%|(?:https?://|mailto:)[^\s<>⟦⟧]+|[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,})", RegexOptions.IgnoreCase)]
    private static partial Regex ProtectedLiteral();

    [GeneratedRegex(@"⟦/?[ip]\d+⟧")]
    private static partial Regex AnyMarker();

    [GeneratedRegex(@"[\t\f\v ]+")]
    private static partial Regex HorizontalWhitespace();

    [GeneratedRegex(@"\n{3,}")]
    private static partial Regex ExcessLineBreaks();

    [GeneratedRegex(@"^\s*--\s*(?:\n|$)")]
    private static partial Regex SignatureDelimiter();

    /// <summary>
    /// This state is shared by one Project call. It numbers segments and tokens in document order.
    /// </summary>
    private sealed class ProjectionState
    {
        public int SegmentIndex { get; set; }
        public int InlineIndex { get; set; }
        public int ProtectedIndex { get; set; }
    }
}
