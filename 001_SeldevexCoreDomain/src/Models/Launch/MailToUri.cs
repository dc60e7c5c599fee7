/*
 * Parses a mailto link entirely in the constructor. The text before '?' gives To addresses, and
 * each '&'-separated name=value pair after it adds To, Cc or Bcc addresses or sets Subject or
 * Body; any other name is ignored.
 */
using System.Net;

namespace Seldevex.Core.Domain.Models.Launch;

/// <summary>
/// A mailto: link (RFC 6068) read into its recipients, subject and body.
/// </summary>
public class MailToUri
{
    /// <summary>
    /// Null becomes empty text, which yields empty address lists and null Subject and Body.
    /// </summary>
    public MailToUri(string uri)
    {
        var value = (uri ?? string.Empty).Trim();
        if (value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            value = value["mailto:".Length..];

        var queryStart = value.IndexOf('?');
        var addresses = queryStart < 0 ? value : value[..queryStart];
        To.AddRange(SplitAddresses(addresses));

        if (queryStart < 0)
            return;

        foreach (var pair in value[(queryStart + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            // Names are unescaped, trimmed and lowered, so "Subject" and "SUBJECT" match; a pair
            // without '=' gets empty text.
            var name = Uri.UnescapeDataString(separator < 0 ? pair : pair[..separator]).Trim().ToLowerInvariant();
            var text = separator < 0 ? string.Empty : Uri.UnescapeDataString(pair[(separator + 1)..]);

            switch (name)
            {
                case "to": To.AddRange(SplitAddresses(text)); break;
                case "cc": Cc.AddRange(SplitAddresses(text)); break;
                case "bcc": Bcc.AddRange(SplitAddresses(text)); break;
                // A repeated subject or body keeps the last value, while repeated to, cc or bcc
                // pairs keep adding to their lists.
                case "subject": Subject = text; break;
                case "body": Body = text; break;
            }
        }
    }

    /// <summary>
    /// These initializers run before the constructor body, so the lists already exist when parsing
    /// adds to them.
    /// </summary>
    public List<string> To { get; } = new();
    public List<string> Cc { get; } = new();
    public List<string> Bcc { get; } = new();
    public string Subject { get; }
    public string Body { get; }

    private static IEnumerable<string> SplitAddresses(string addresses)
        => Uri.UnescapeDataString(addresses ?? string.Empty)
              .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
