using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Matches domains, mail exchangers and incoming hosts against fixed lists. All inputs are trimmed,
/// have a trailing dot removed and are lowercased first, so "Gmail.com." matches "gmail.com".
/// </summary>
public static class KnownMailHosts
{
    private static readonly string[] GoogleConsumerDomains = ["gmail.com", "googlemail.com"];
    private static readonly string[] MicrosoftConsumerBrands = ["outlook", "hotmail", "live"];
    private static readonly string[] MicrosoftConsumerDomains = ["msn.com"];
    private static readonly string[] GoogleMxSuffixes = ["google.com", "googlemail.com"];
    private static readonly string[] MicrosoftMxSuffixes = ["mail.protection.outlook.com", "mx.microsoft"];
    private static readonly string[] MailFilterMxSuffixes = ["pphosted.com", "ppe-hosted.com", "mimecast.com", "barracudanetworks.com", "iphmx.com", "messagelabs.com"];
    private static readonly string[] GoogleImapHosts = ["imap.gmail.com", "imap.googlemail.com"];
    private static readonly string[] MicrosoftImapHosts = ["outlook.office365.com", "imap-mail.outlook.com", "outlook.office.com"];
    private static readonly string[] MicrosoftExchangeOnlineSuffixes = ["outlook.office365.com", "outlook.office.com", "office365.us", "outlook.cn", "outlook.com"];

    public static MailProviderType? GetConsumerProvider(string? domain)
    {
        var normalized = Normalize(domain);
        if (normalized.Length == 0)
        {
            return null;
        }

        if (Array.Exists(GoogleConsumerDomains, candidate => candidate == normalized))
        {
            return MailProviderType.Gmail;
        }

        if (Array.Exists(MicrosoftConsumerDomains, candidate => candidate == normalized))
        {
            return MailProviderType.Outlook;
        }

        // Microsoft brand domains take two or three labels starting with a brand, such as
        // "outlook.com" or "hotmail.co.uk".
        var labels = normalized.Split('.');
        if (labels.Length is < 2 or > 3 || !Array.Exists(MicrosoftConsumerBrands, brand => brand == labels[0]))
        {
            return null;
        }

        // With three labels the last must be two letters and the middle at most three, so
        // "live.co.uk" matches but "live.example.com" does not.
        return labels.Length == 2 || (labels[2].Length == 2 && labels[1].Length <= 3)
            ? MailProviderType.Outlook
            : null;
    }

    /// <summary>
    /// Google suffixes are checked before Microsoft ones; a host matching neither gives null.
    /// </summary>
    public static MailProviderType? GetHostedMailProviderByMx(string? mxHost)
    {
        var host = Normalize(mxHost);
        if (HasAnySuffix(host, GoogleMxSuffixes))
        {
            return MailProviderType.Gmail;
        }

        return HasAnySuffix(host, MicrosoftMxSuffixes) ? MailProviderType.Outlook : null;
    }

    public static bool IsMailFilterHost(string? mxHost) => HasAnySuffix(Normalize(mxHost), MailFilterMxSuffixes);

    /// <summary>
    /// Incoming hosts must match exactly; subdomains of the listed hosts are not recognised.
    /// </summary>
    public static MailProviderType? GetProviderByImapHost(string? imapHost)
    {
        var normalized = Normalize(imapHost);
        if (normalized.Length == 0)
        {
            return null;
        }

        if (Array.Exists(GoogleImapHosts, candidate => candidate == normalized))
        {
            return MailProviderType.Gmail;
        }

        return Array.Exists(MicrosoftImapHosts, candidate => candidate == normalized)
            ? MailProviderType.Outlook
            : null;
    }

    public static bool IsExchangeOnlineHost(string? host) => HasAnySuffix(Normalize(host), MicrosoftExchangeOnlineSuffixes);

    /// <summary>
    /// A suffix matches the whole host or after a dot, so "mx.google.com" matches "google.com" but
    /// "notgoogle.com" does not. An empty host never matches.
    /// </summary>
    private static bool HasAnySuffix(string host, string[] suffixes)
        => host.Length > 0
           && Array.Exists(suffixes, suffix => host == suffix || host.EndsWith("." + suffix, StringComparison.Ordinal));

    private static string Normalize(string? value)
        => value?.Trim().TrimEnd('.').ToLowerInvariant() ?? string.Empty;
}
