using System.Text;
using HtmlAgilityPack;

namespace Seldevex.Mail.AI.ContentProcessing;

internal sealed record InlineBinding(HtmlNode? Node, string? Literal, string OpeningTag, string ClosingTag)
{
    public static InlineBinding ForLiteral(string literal) =>
        new(Node: null, literal, OpeningTag: string.Empty, ClosingTag: string.Empty);

    public static InlineBinding ForElement(HtmlNode node)
    {
        // Rebuilds the tag with its original casing; every attribute is written with double
        // quotes, so embedded quotes must be escaped.
        var opening = new StringBuilder().Append('<').Append(node.OriginalName);
        foreach (var attribute in node.Attributes)
        {
            // Only the double quote is replaced; the raw value's other characters and existing
            // entities are kept as they are.
            opening.Append(' ').Append(attribute.OriginalName).Append("=\"").Append(HtmlText.QuoteRawAttribute(attribute.Value)).Append('"');
        }
        opening.Append('>');
        return new InlineBinding(Node: node, Literal: null, OpeningTag: opening.ToString(), ClosingTag: $"</{node.OriginalName}>");
    }

    public bool IsLiteral => Literal is not null;
}
