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
    Summary,

    // Where the sensitive-code detector runs.

    /// <summary>Semi-trusted Host service may read sensitive codes. Self-hosted Seldevex Server only.</summary>
    HostSemiTrusted,

    /// <summary>AI runs on client; raw codes never leave the device.</summary>
    LocalExactText,

    /// <summary>
    /// Codes are masked into placeholders like [CODE_1] before text reaches a shared/cloud model and restored afterwards.
    /// </summary>
    SharedMaskedCode
}

/// <summary>
/// JSON uses the member names verbatim; a rename breaks previously written data.
/// Semantic role of a segment, independent of where it sits in the email.
/// Lets the AI skip segments whose translation would be harmful.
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
    Code,

    /// <summary>
    /// Subject appears here and in MailContentSection; the two enums carry separate meanings and
    /// are set independently.
    /// </summary>
    Subject,
    Caption,

    /// <summary>Alt text of an image. Marked translatable explicitly.</summary>
    ImageAltText,

    /// <summary>URL not explicitly marked for translation. Never translate.</summary>
    Url,

    /// <summary>
    /// Dates, currencies, email addresses and identifier codes sit beside prose kinds so the AI can
    /// recognize them and leave them unchanged.
    /// </summary>
    Date,
    Currency,
    EmailAddress,

    /// <summary>OTP code, tracking number, ticket number. Preserved exactly.</summary>
    IdentifierCode
}

/// <summary>
/// Where in the email a translatable string sits. The client uses this to decide
/// whether a string is translatable when rebuilding the email with translations.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<MailContentSection>))]
public enum MailContentSection
{
    CurrentMessage,
    Signature,
    QuotedHistory,

    /// <summary>
    /// Serialized by name through JsonStringEnumConverter, so renaming a member changes the wire
    /// value while reordering does not.
    /// </summary>
    Subject,

    /// <summary>Plain text body.</summary>
    Body,

    /// <summary>
    /// A span of prose inside the rendered HTML body. Client rebuilds the HTML around translated spans.
    /// </summary>
    HtmlText
}
