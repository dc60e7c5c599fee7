using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Where in the email a translatable string sits. The client uses this to decide
/// whether a string is translatable when rebuilding the email with translations.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<MailContentSection>))]
public enum MailContentSection
{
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

/// <summary>
/// Semantic role of a segment, independent of where it sits in the email.
/// Lets the AI skip segments whose translation would be harmful.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<MailContentSegmentKind>))]
public enum MailContentSegmentKind
{
    /// <summary>
    /// Subject appears here and in MailContentSection; the two enums carry separate meanings and
    /// are set independently.
    /// </summary>
    Subject,
    Paragraph,

    /// <summary>Heading text inside HTML.</summary>
    Heading,
    ListItem,
    TableCell,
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

/// <summary>Where the sensitive-code detector runs.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<MailContentProjectionProfile>))]
public enum MailContentProjectionProfile
{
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
/// Canonical client-side representation of email content used to build an encrypted AI request.
/// </summary>
public sealed record MailContentSegment(string Id,
                                        MailContentSection Section,
                                        MailContentSegmentKind Kind,
                                        string Text);

/// <summary>
/// Bundles segments with their normalized text and content hash; Version and Profile travel with
/// it, so a consumer can tell how the segments were produced and whether codes were masked.
/// </summary>
public sealed record MailContentProjection(string Version,
                                           MailContentProjectionProfile Profile,
                                           IReadOnlyList<MailContentSegment> Segments,
                                           string NormalizedText,
                                           string ContentHash);

/// <summary>
/// What the client encrypts and sends for a translate request.
/// Only segments the AI is allowed to translate appear here.
/// </summary>
public sealed record MailTranslationDocument(string SourceLanguage,
                                             string TargetLanguage,
                                             IReadOnlyList<MailContentSegment> Segments);

/// <summary>Single translated segment returned by the AI.</summary>
public sealed record MailTranslation(string Id, string Text);

/// <summary>What the AI returns. Decrypted on the client and merged back into the message.</summary>
public sealed record MailTranslationResult(string DetectedSourceLanguage,
                                           IReadOnlyList<MailTranslation> Translations);

/// <summary>
/// Optional identity and policy metadata for decision AI backends.
/// BYOK and BYOA implementations can report which runtime produced a result and whether
/// a model/provider selection can be pinned by Seldevex.
/// </summary>
public sealed record DecisionBackendDescriptor(string BackendId,
                                               bool SupportsModelPinning,
                                               bool ReportsCost);
