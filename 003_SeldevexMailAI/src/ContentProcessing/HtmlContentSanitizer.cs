using System.Text;
using HtmlAgilityPack;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.ContentProcessing;

public sealed record MailContentProcessingOptions(int MaxInputCharacters = 1_000_000);

public sealed partial class HtmlContentSanitizer : IHtmlContentSanitizer
{
    public SanitizedMailBody Sanitize(string html, int maxInputCharacters)
    {
        ArgumentNullException.ThrowIfNull(html);

        // Both projections run over the same input, so a malformed document costs two parses; the
        // reader text keeps quoted containers while the dequoted text drops them.
        var readerResult = _projector.Project(html, MailContentProjectionProfile.Reader, maxInputCharacters);
        var dequotedResult = _projector.Project(html, MailContentProjectionProfile.Dequoted, maxInputCharacters);

        // First argument is the full reader text, second the text with quoted replies removed;
        // callers build output only from the second.
        return new SanitizedMailBody(readerResult.Projection.NormalizedText, dequotedResult.Projection.NormalizedText);
    }

    private static readonly HashSet<string> BreakTags = new(StringComparer.OrdinalIgnoreCase)
    {
        "address", "article", "aside", "blockquote", "br", "dd", "div", "dl", "dt",
        "figcaption", "figure", "footer", "h1", "h2", "h3", "h4", "h5", "h6", "header", "hr",
        "li", "main", "nav", "ol", "p", "pre", "section", "table", "tbody", "td", "tfoot", "th", "thead", "tr", "ul"
    };

    private static readonly HashSet<string> DropWithContents = new(StringComparer.OrdinalIgnoreCase)
    {
        "applet", "audio", "button", "canvas", "embed", "form", "frame", "frameset", "head", "iframe", "img",
        "input", "link", "map", "meta", "noscript", "object", "option", "picture", "script", "select", "source",
        "style", "svg", "template", "textarea", "track", "video"
    };

    private static readonly string[] QuotedContainerMarkers =
    [
        "gmail_quote", "gmail_extra", "yahoo_quoted", "protonmail_quote", "moz-cite-prefix", "moz-forward-container",
        "outlookmessageheader", "replyForwardMsg", "skype_c2c_menu_container"
    ];

    private readonly MailContentProjector _projector = new();

    /// <summary>
    /// Walks the tree into one builder and normalizes once at the end, so duplicate line breaks
    /// from nested blocks collapse there.
    /// </summary>
    private static string ExtractVisibleText(HtmlNode root, bool removeQuotedContainers)
    {
        var builder = new StringBuilder();
        Append(root, builder, removeQuotedContainers);
        return MailTextNormalizer.Normalize(builder.ToString());
    }

    private static void Append(HtmlNode node, StringBuilder builder, bool removeQuotedContainers)
    {
        if (node.NodeType == HtmlNodeType.Comment)
            return;

        if (node.NodeType == HtmlNodeType.Text)
        {
            builder.Append(HtmlEntity.DeEntitize(node.InnerText));
            return;
        }

        if (node.NodeType != HtmlNodeType.Element && node.NodeType != HtmlNodeType.Document)
            return;

        var name = node.Name.ToLowerInvariant();
        // A dropped, hidden or quoted element takes its whole subtree with it, so visible text
        // inside a hidden wrapper is lost too.
        if (DropWithContents.Contains(name) || IsHidden(node) || (removeQuotedContainers && IsQuotedContainer(node)))
            return;

        var block = BreakTags.Contains(name);
        // Skipping the leading break when the builder is empty keeps the output from starting with
        // a blank line.
        if (block && builder.Length > 0)
            builder.AppendLine();

        foreach (var child in node.ChildNodes)
            Append(child, builder, removeQuotedContainers);

        if (block)
            builder.AppendLine();
    }

    private static bool IsQuotedContainer(HtmlNode node)
    {
        if (node.Name.Equals("blockquote", StringComparison.OrdinalIgnoreCase))
            return true;

        // Id and class are joined with a space so a marker can match either one; matching is by
        // substring, so "gmail_quote_x" also counts.
        var marker = $"{node.GetAttributeValue("id", string.Empty)} {node.GetAttributeValue("class", string.Empty)}";
        return QuotedContainerMarkers.Any(value => marker.Contains(value, StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsHidden(HtmlNode node)
    {
        if (node.Attributes["hidden"] is not null ||
            node.GetAttributeValue("aria-hidden", string.Empty).Equals("true", StringComparison.OrdinalIgnoreCase))
            return true;

        var style = node.GetAttributeValue("style", string.Empty);
        // Opacity and font-size only match an exact zero followed by a unit, separator or end, so
        // "opacity:0.5" or "font-size:0.8em" stay visible.
        if (HiddenStyle().IsMatch(style))
            return true;

        var marker = $"{node.GetAttributeValue("id", string.Empty)} {node.GetAttributeValue("class", string.Empty)}";
        // Markers must sit between separators or the string ends, so "preheader-top" matches but
        // "previewer" does not.
        return HiddenMarker().IsMatch(marker);
    }

    [System.Text.RegularExpressions.GeneratedRegex(@"(?:display\s*:\s*none|visibility\s*:\s*hidden|opacity\s*:\s*0(?:[;\s]|$)|font-size\s*:\s*0(?:px|pt|em|rem|%|[;\s]|$))", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex HiddenStyle();

    [System.Text.RegularExpressions.GeneratedRegex(@"(?:^|[\s_-])(?:hidden|preheader|preview|tracking|tracker|pixel)(?:$|[\s_-])", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex HiddenMarker();
}
