namespace Seldevex.Mail.AI.ContentProcessing;

public interface IHtmlContentSanitizer
{
    /// <summary>
    /// The maxInputCharacters limit is passed to the implementation with every call.
    /// </summary>
    SanitizedMailBody Sanitize(string html, int maxInputCharacters);
}
