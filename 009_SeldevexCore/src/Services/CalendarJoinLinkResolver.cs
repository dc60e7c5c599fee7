/*
 * Finds an event's online-meeting link. It HTML-decodes the location and then the description and
 * scans each for http(s) links. The first link that parses as an absolute URI and whose host is a
 * listed meeting service, or a subdomain of one, is returned.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Seldevex.Core.Domain.Entities.Calendar;

namespace Seldevex.Core.Services;

/// <summary>
/// Finds the online-meeting link of an event: the first http(s) link to a known meeting service in its location,
/// then in its description.
/// </summary>
public static class CalendarJoinLinkResolver
{
    /// <summary>
    /// The match ends at whitespace, quotes, angle brackets, parentheses or square brackets, so a
    /// link wrapped in markup or brackets stops before the wrapper.
    /// </summary>
    private static readonly Regex Link = new(@"https?://[^\s""'<>()\[\]]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly string[] MeetingHosts =
    [
        "teams.microsoft.com", "teams.live.com", "meet.google.com", "zoom.us", "zoomgov.com", "webex.com",
        "gotomeeting.com", "meet.goto.com", "whereby.com", "meet.jit.si", "chime.aws", "bluejeans.com", "skype.com"
    ];

    public static bool TryGetEffectiveJoinUri(CalendarItem item, out Uri joinUri)
    {
        joinUri = null;
        if (item is null)
            return false;

        foreach (var text in new[] { item.Location, item.Description })
        {
            if (string.IsNullOrWhiteSpace(text))
                continue;

            // Decoding first turns entities such as &amp; back into characters, so query strings
            // in HTML descriptions survive.
            foreach (Match match in Link.Matches(WebUtility.HtmlDecode(text)))
            {
                // Trailing periods, commas and semicolons are sentence punctuation, not part of
                // the link, and are trimmed before parsing.
                if (Uri.TryCreate(match.Value.TrimEnd('.', ',', ';'), UriKind.Absolute, out var candidate) && IsMeetingHost(candidate.Host))
                {
                    joinUri = candidate;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// "us02web.zoom.us" matches "zoom.us" through the dot-prefixed suffix, while "notzoom.us" does
    /// not.
    /// </summary>
    private static bool IsMeetingHost(string host)
        => MeetingHosts.Any(known => host.Equals(known, StringComparison.OrdinalIgnoreCase)
                                     || host.EndsWith("." + known, StringComparison.OrdinalIgnoreCase));
}
