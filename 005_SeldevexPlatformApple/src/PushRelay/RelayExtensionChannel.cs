using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Seldevex.Platform.Apple.PushRelay;

public static class RelayExtensionShared
{
    public const string DirectoryScope = "relay-extension";
    public const string NotifiedScope = "relay-notified";
    /// <summary>
    /// At most this many notified ids are kept in the shared marker.
    /// </summary>
    public const int MaxNotifiedIds = 50;
    public const string AppGroupIdentifier = "group.com.winomail.macos";
    public const string SharedPicturesFolder = "SenderPictures";

    public const string ProviderGraph = "graph";
    public const string ProviderGmail = "gmail";
    public const string ProviderImap = "imap";

    // The file name is derived from the trimmed, lower-case address.
    public static string SharedPictureFileName(string address)
        => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(address.Trim().ToLowerInvariant()))) + ".img";
}

/// <summary>
/// Account details shared with the notification extension.
/// </summary>
public sealed class RelayExtensionAccount
{
    public string Provider { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string? AuthenticationAddress { get; set; }
    public string? CredentialKey { get; set; }
}

/// <summary>Recently notified ids with the time they were last updated.</summary>
public sealed class RelayNotifiedMarker
{
    /// <summary>
    /// Set by the code that writes the marker; the ids are kept in list order.
    /// </summary>
    public DateTimeOffset UpdatedUtc { get; set; }
    public List<string> Ids { get; set; } = new();
}
