namespace Seldevex.Core.Domain.Models.Contacts;

public static class RecipientAddressHeuristics
{
    private static readonly HashSet<string> AutomatedLocalParts = new(StringComparer.Ordinal)
    {
        "noreply", "no-reply", "no_reply", "donotreply", "do-not-reply", "do_not_reply",
        "notification", "notifications", "notify", "alert", "alerts", "mailer", "mailer-daemon",
        "postmaster", "bounce", "bounces", "automated", "auto", "system", "info", "news",
        "newsletter", "newsletters", "marketing", "promo", "promotions", "offers", "deals",
        "digest", "updates", "update", "support", "service", "billing", "receipts", "orders",
        "hello", "team",
    };

    private static readonly string[] AutomatedNameParts = ["no reply", "noreply", "no-reply", "do not reply", "donotreply", "notification"];

    /// <summary>
    /// True when the address or display name looks like a machine sender rather than a person:
    /// a local part such as "noreply", "notifications" or "newsletter" (also as one of its
    /// dot, dash, underscore or plus separated words), or a "no reply" display name.
    /// </summary>
    public static bool IsAutomatedAddress(string address, string displayName)
    {
        var atIndex = address?.LastIndexOf('@') ?? -1;
        var localPart = atIndex > 0 ? address[..atIndex].ToLowerInvariant() : string.Empty;

        if (localPart.Length > 0
            && (AutomatedLocalParts.Contains(localPart)
                || localPart.Split(['.', '-', '_', '+'], StringSplitOptions.RemoveEmptyEntries).Any(AutomatedLocalParts.Contains)))
        {
            return true;
        }

        var name = displayName?.ToLowerInvariant() ?? string.Empty;
        return AutomatedNameParts.Any(part => name.Contains(part, StringComparison.Ordinal));
    }
}
