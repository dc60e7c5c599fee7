using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Contacts;

/// <summary>
/// Sorts a sender into person, newsletter or service.
/// </summary>
public static class MailSenderClassifier
{
    /// <summary>
    /// Classify an address + display name. Person means "not automated".
    /// </summary>
    public static MailSenderKind Classify(string address, string displayName)
    {
        // Null inputs become empty strings, so the heuristic and Words never receive null.
        string normalizedAddress = address?.Trim() ?? string.Empty;
        string normalizedDisplayName = displayName?.Trim() ?? string.Empty;

        // Only automated senders are split further; everything else counts as a person.
        if (!RecipientAddressHeuristics.IsAutomatedAddress(normalizedAddress, normalizedDisplayName))
        {
            return MailSenderKind.Person;
        }

        bool looksLikeNewsletter = Words(normalizedAddress)
            .Concat(Words(normalizedDisplayName))
            .Any(NewsletterWords.Contains);

        return looksLikeNewsletter ? MailSenderKind.Newsletter : MailSenderKind.Service;
    }

    /// <summary>
    /// Does this sender identity belong to the requested kind? All matches every sender;
    /// specific kinds mean "this exact kind".
    /// </summary>
    public static bool Matches(MailSenderKind wanted, string address, string displayName)
    {
        // All returns true without classifying.
        return wanted == MailSenderKind.All || Classify(address, displayName) == wanted;
    }

    private static IEnumerable<string> Words(string text)
    {
        // Lowercasing lets the ordinal set match "Weekly-Digest" as "weekly" and "digest"; empty
        // text yields no words.
        return text.ToLowerInvariant().Split(['@', '.', '-', '_', '+', ' ', ',', '|', ':'], System.StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Words that mark an automated sender as a newsletter.
    /// </summary>
    private static readonly HashSet<string> NewsletterWords = new(System.StringComparer.Ordinal)
    {
        "newsletter", "newsletters", "news", "marketing", "mkt", "promo", "promos",
        "promotion", "promotions", "offers", "offer", "deals", "deal", "digest", "weekly",
        "campaign", "campaigns", "sale", "sales", "shop", "store",
    };
}
