using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Reader;

/// <summary>
/// Parses user-entered sender rules into a lowercase address or domain form and derives domain
/// lookup keys.
/// </summary>
public static class RemoteContentRulePattern
{
    public static string Normalize(string input, out RemoteContentRuleKind kind)
    {
        kind = RemoteContentRuleKind.Address;
        if (string.IsNullOrWhiteSpace(input)) return null;

        var pattern = input.Trim().ToLowerInvariant();
        if (pattern.StartsWith('<') && pattern.EndsWith('>'))
        {
            pattern = pattern[1..^1].Trim();
        }

        if (pattern.StartsWith("mailto:", System.StringComparison.Ordinal))
        {
            pattern = pattern["mailto:".Length..].Trim();
        }

        // A wildcard or leading '@' reduces to the bare domain, so the rule becomes a domain rule.
        if (pattern.StartsWith("*.", System.StringComparison.Ordinal))
        {
            pattern = pattern[2..];
        }
        else if (pattern.StartsWith('@'))
        {
            pattern = pattern[1..];
        }

        pattern = pattern.TrimEnd('.');
        if (pattern.Length == 0 || pattern.Any(char.IsWhiteSpace)) return null;

        var atIndex = pattern.IndexOf('@');
        if (atIndex >= 0)
        {
            // An address needs a non-empty local part, exactly one '@', and a dotted domain.
            if (atIndex == 0 ||
                atIndex != pattern.LastIndexOf('@') ||
                !IsValidDomain(pattern[(atIndex + 1)..]))
            {
                return null;
            }

            kind = RemoteContentRuleKind.Address;
            return pattern;
        }

        if (!IsValidDomain(pattern)) return null;

        kind = RemoteContentRuleKind.Domain;
        return pattern;
    }

    public static string GetDomain(string address)
    {
        if (string.IsNullOrWhiteSpace(address)) return string.Empty;

        var normalized = address.Trim();
        var atIndex = normalized.LastIndexOf('@');
        if (atIndex < 0 || atIndex >= normalized.Length - 1) return string.Empty;

        return normalized[(atIndex + 1)..].TrimEnd('.').ToLowerInvariant();
    }

    /// <summary>
    /// Lists the domain and each parent that still contains a dot, e.g. "mail.a.example.com" gives
    /// "mail.a.example.com", "a.example.com", "example.com"; a dotless domain gives none.
    /// </summary>
    public static List<string> GetDomainCandidates(string domain)
    {
        List<string> candidates = new();
        if (string.IsNullOrWhiteSpace(domain)) return candidates;

        var value = domain.Trim().TrimEnd('.').ToLowerInvariant();
        while (value.Contains('.'))
        {
            candidates.Add(value);
            value = value[(value.IndexOf('.') + 1)..];
        }

        return candidates;
    }

    /// <summary>
    /// Requires at least one dot, no leading dot and no empty labels; only letters, digits, '-' and
    /// '.' are allowed.
    /// </summary>
    private static bool IsValidDomain(string domain) =>
        domain.Length > 0 &&
        domain.Contains('.') &&
        !domain.StartsWith('.') &&
        !domain.Contains("..", System.StringComparison.Ordinal) &&
        domain.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '.');
}
