using HtmlAgilityPack;

namespace Seldevex.Mail.AI.ContentProcessing;

public sealed class VisibleTextExtractor : IVisibleTextExtractor
{
    /// <summary>
    /// A null input is treated as empty, so the result is never built from null.
    /// </summary>
    public string Extract(string sanitizedHtml)
    {
        var document = new HtmlDocument();
        document.LoadHtml(sanitizedHtml ?? string.Empty);
        return MailTextNormalizer.Normalize(HtmlEntity.DeEntitize(document.DocumentNode.InnerText ?? string.Empty));
    }
}
