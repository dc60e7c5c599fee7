using HtmlAgilityPack;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.ContentProcessing;

/// <summary>
/// The node is kept so a segment and its inline tokens can be mapped back to the processed
/// document.
/// </summary>
internal sealed record MailContentSegmentBinding(
    MailContentSegment Segment,
    HtmlNode Node,
    IReadOnlyDictionary<string, InlineBinding> InlineBindings);
