namespace Seldevex.Mail.AI.ContentProcessing;

/// <summary>
/// Holds two renderings of one body; which one a caller reads is its own choice.
/// </summary>
public sealed record SanitizedMailBody(string SecurityCleanText, string DequotedText);
