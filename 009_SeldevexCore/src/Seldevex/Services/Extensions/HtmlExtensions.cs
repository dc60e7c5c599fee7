/*
 * Turns an HTML string into plain preview text. HtmlAgilityPack parses it, and AppendText walks
 * the node tree depth-first, appending decoded text nodes and adding newlines for block elements
 * and <br>. GetPreviewText then collapses spaces, trims each line and caps runs of empty lines.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace Seldevex.Services.Extensions;

public static class HtmlExtensions
{
    /// <summary>
    /// Newlines are left out of this class so line breaks survive, while a decoded &amp;nbsp;
    /// (U+00A0) collapses like an ordinary space.
    /// </summary>
    private static readonly Regex Whitespace = new(@"[ \t\f\v\u00A0]+", RegexOptions.Compiled);
    /// <summary>
    /// Three newlines mean two empty lines in a row, and replacing them with two newlines keeps
    /// exactly one.
    /// </summary>
    private static readonly Regex BlankLines = new(@"\n{3,}", RegexOptions.Compiled);

    /// <summary>
    /// The readable text of an HTML body: scripts, styles and comments dropped, block elements and &lt;br&gt; as line
    /// breaks, entities decoded, runs of spaces collapsed and at most one empty line in a row.
    /// </summary>
    public static string GetPreviewText(this string html)
    {
        if (string.IsNullOrWhiteSpace(html))
            return string.Empty;

        var document = new HtmlDocument();
        document.LoadHtml(html);

        var text = new StringBuilder();
        AppendText(document.DocumentNode, text);

        var lines = Whitespace.Replace(text.ToString().Replace("\r\n", "\n"), " ").Split('\n');
        for (var index = 0; index < lines.Length; index++)
            lines[index] = lines[index].Trim();

        return BlankLines.Replace(string.Join("\n", lines), "\n\n").Trim();
    }

    private static void AppendText(HtmlNode node, StringBuilder text)
    {
        switch (node.NodeType)
        {
            case HtmlNodeType.Comment:
                return;
            case HtmlNodeType.Text:
                text.Append(WebUtility.HtmlDecode(node.InnerText));
                return;
        }

        var name = node.Name.ToLowerInvariant();
        if (name is "script" or "style" or "head" or "title")
            return;

        if (name == "br")
        {
            text.Append('\n');
            return;
        }

        // A block adds a newline on both sides, so "<p>a</p><p>b</p>" gives "\na\n\nb\n", which
        // the final trim turns into "a\n\nb".
        var isBlock = name is "p" or "div" or "li" or "tr" or "h1" or "h2" or "h3" or "h4" or "h5" or "h6" or "blockquote" or "pre" or "table" or "ul" or "ol";
        if (isBlock)
            text.Append('\n');

        foreach (var child in node.ChildNodes)
            AppendText(child, text);

        if (isBlock)
            text.Append('\n');
    }
}
