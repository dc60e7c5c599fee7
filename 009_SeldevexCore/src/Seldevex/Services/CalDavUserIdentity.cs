using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldevex.Services;

/// <summary>
/// The addresses under which a calendar server knows the account's user: its
/// calendar-user-address-set (mailto: entries) plus the account's own address.
/// </summary>
public sealed class CalDavUserIdentity
{
    private readonly HashSet<string> _addresses;

    private CalDavUserIdentity(IReadOnlyList<string> emailAddresses, string? organizerAddress)
    {
        EmailAddresses = emailAddresses;
        OrganizerAddress = organizerAddress;
        _addresses = new HashSet<string>(emailAddresses, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Plain e-mail addresses (no mailto: prefix), the server's first.
    /// </summary>
    public IReadOnlyList<string> EmailAddresses { get; }

    /// <summary>
    /// The address the user organizes events under: the first one the server advertised, else the account address.
    /// </summary>
    public string? OrganizerAddress { get; }

    /// <summary>
    /// Builds the identity from calendar user addresses (mailto: URIs or bare addresses; other hrefs are ignored)
    /// and the account address, which is always included last.
    /// </summary>
    public static CalDavUserIdentity Resolve(IEnumerable<string>? calendarUserAddresses, string? accountAddress)
    {
        var addresses = new List<string>();

        foreach (var candidate in (calendarUserAddresses ?? Enumerable.Empty<string>()).Append(accountAddress))
        {
            var address = Normalize(candidate);

            if (address.Length > 0 && !addresses.Contains(address, StringComparer.OrdinalIgnoreCase))
                addresses.Add(address);
        }

        return new CalDavUserIdentity(addresses, addresses.FirstOrDefault());
    }

    public bool IsUser(string? address)
    {
        var normalized = Normalize(address);
        return normalized.Length > 0 && _addresses.Contains(normalized);
    }

    /// <summary>
    /// Maps an organizer address that is one of the user's own onto <see cref="OrganizerAddress"/>; any other address is returned unchanged.
    /// </summary>
    public string? ResolveOrganizerAddress(string? address)
        => IsUser(address) && !string.IsNullOrWhiteSpace(OrganizerAddress) ? OrganizerAddress : address;

    /// <summary>
    /// "mailto:a@b" and "a@b" give "a@b"; anything without an '@' (a principal href) gives an empty string.
    /// </summary>
    internal static string Normalize(string? address)
    {
        var value = (address ?? string.Empty).Trim();

        if (value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            value = value["mailto:".Length..].Trim();

        return value.Contains('@') && !value.Contains('/') ? value : string.Empty;
    }
}
