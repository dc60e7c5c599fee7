using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Seldevex.Mail.AI.Abstractions.Summarization;

namespace Seldevex.Mail.AI.ContentProcessing.Services;

/// <summary>
/// Performs URL fingerprint resolution for TRACE extraction.
/// </summary>
public sealed partial class UrlFingerprintResolver
{
    private static readonly Regex BareUrlRegex = LinkRegex();

    public IReadOnlyList<UrlFingerprint> Resolve(string htmlBody, string? plainTextBody)
    {
        var fingerprints = new List<UrlFingerprint>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (!string.IsNullOrWhiteSpace(htmlBody))
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(htmlBody);

            var anchors = doc.DocumentNode.SelectNodes("//a[@href]");
            if (anchors != null)
            {
                foreach (var anchor in anchors)
                {
                    var href = anchor.GetAttributeValue("href", null);
                    if (string.IsNullOrWhiteSpace(href)) continue;

                    var text = anchor.InnerText.Trim();
                    if (seen.Add(href))
                    {
                        fingerprints.Add(new UrlFingerprint
                        {
                            OriginalUrl = href,
                            VisibleLabel = text,
                            Source = UrlSource.Html
                        });
                    }
                }
            }
        }

        if (!string.IsNullOrWhiteSpace(plainTextBody))
        {
            var match = BareUrlRegex.Match(plainTextBody);
            while (match.Success)
            {
                var url = match.Value.TrimEnd('.', ',', ')', ']');
                if (seen.Add(url))
                {
                    fingerprints.Add(new UrlFingerprint
                    {
                        OriginalUrl = url,
                        VisibleLabel = url,
                        Source = UrlSource.PlainText
                    });
                }
                match = match.NextMatch();
            }
        }

        return fingerprints;
    }

    [GeneratedRegex(@"(?i)\b(?:https?://|www\.)[^\s<>]+|\bmailto:[^\s<>]+")]
    private static partial Regex LinkRegex();
}
