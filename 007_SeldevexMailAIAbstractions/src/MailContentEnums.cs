using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// No converter here, so with default options this serializes as its underlying integer; reordering
/// members changes stored values.
/// </summary>
public enum MailBodyFormat
{
    PlainText,
    Html
}

/// <summary>
/// Without name attributes the C# member names are written as is, so renaming a member changes the
/// JSON.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<MailContentProjectionProfile>))]
public enum MailContentProjectionProfile
{
    Reader,
    Translation,
    Inference,
    Preview,
    Accessibility,
    Dequoted,
    KnowledgeBase,
    ReaderPreExplanation,
    SemanticPreview,
    Summary
}

/// <summary>
/// JSON uses the member names verbatim; a rename breaks previously written data.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<MailContentSegmentKind>))]
public enum MailContentSegmentKind
{
    Heading,
    Paragraph,
    ListItem,
    Quote,
    Signature,
    TableCell,
    Code
}

[JsonConverter(typeof(JsonStringEnumConverter<MailContentSection>))]
public enum MailContentSection
{
    CurrentMessage,
    Signature,
    QuotedHistory
}
