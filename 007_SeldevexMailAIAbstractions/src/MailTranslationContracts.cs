using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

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
