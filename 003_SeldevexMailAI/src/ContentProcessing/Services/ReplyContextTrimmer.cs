using System.Text;
using System.Text.RegularExpressions;

namespace Seldevex.Mail.AI.ContentProcessing.Services;

/// <summary>
/// Removes quoted replies, forwarded content, and boilerplate signatures from email body text.
/// </summary>
public sealed partial class ReplyContextTrimmer
{
    private static readonly Regex QuoteHeaderRegex = QuotedHeaderRegex();
    private static readonly Regex BoilerplateRegex = SignOffRegex();
    private static readonly Regex HiddenStyleRegex = HiddenStyleRegex2();

    /// <summary>
    /// Trims a plain text body to retain only the current message's "ask" context:
    /// the latest author body without quoted replies or boilerplate signatures.
    /// </summary>
    public string Trim(string? plainTextBody)
    {
        if (string.IsNullOrWhiteSpace(plainTextBody)) return string.Empty;

        var lines = plainTextBody.Replace("\r\n", "\n").Split('\n');
        var sb = new StringBuilder();
        var foundQuote = false;

        foreach (var line in lines)
        {
            if (!foundQuote && QuoteHeaderRegex.IsMatch(line))
            {
                foundQuote = true;
                break;
            }

            if (!foundQuote && BoilerplateRegex.IsMatch(line))
                break;

            sb.AppendLine(line);
        }

        return sb.ToString().Trim();
    }

    /// <summary>
    /// Determines if an HTML element should be excluded from AI extraction
    /// based on hidden character inline styles.
    /// </summary>
    public bool IsHiddenElement(string? style)
    {
        if (string.IsNullOrWhiteSpace(style)) return false;
        return HiddenStyleRegex.IsMatch(style);
    }

    [GeneratedRegex(@"(?i)^(?:-{2,}\s*(?:original|forwarded) message\s*-{2,}|on .{0,240} wrote:|from:\s+.+|sent:\s+.+|to:\s+.+|subject:\s+.+)$")]
    private static partial Regex QuotedHeaderRegex();

    [GeneratedRegex(@"(?i)^(?:--|sent from my |get outlook for|unsubscribe\b|manage (?:your )?preferences\b|confidentiality notice\b|best regards[,]?$|kind regards[,]?$|regards[,]?$)")]
    private static partial Regex SignOffRegex();

    [GeneratedRegex(@"(?:display\s*:\s*none|visibility\s*:\s*hidden|opacity\s*:\s*0(?:[;\s]|$))", RegexOptions.IgnoreCase)]
    private static partial Regex HiddenStyleRegex2();
}
