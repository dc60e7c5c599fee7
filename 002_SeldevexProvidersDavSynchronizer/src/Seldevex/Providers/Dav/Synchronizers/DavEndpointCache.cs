/*
 * Holds concurrent per-key state: CalDAV discovery locks and endpoints keyed by Guid, and string
 * sets recording CardDAV rejections.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Seldevex.Providers.Dav.Synchronizers;

public sealed class DavEndpointCache
{
    internal ConcurrentDictionary<Guid, SemaphoreSlim> CalDavDiscoveryLocks { get; } = new();

    internal ConcurrentDictionary<Guid, DiscoveredDavEndpoint> CalDavEndpoints { get; } = new();

    /// <summary>
    /// The byte value is unused, so this acts as a concurrent set; keys compare ordinally and
    /// case-sensitively.
    /// </summary>
    internal ConcurrentDictionary<string, byte> CardDavSyncCollectionRejected { get; } = new(StringComparer.Ordinal);

    internal ConcurrentDictionary<string, byte> CardDavMultigetRejected { get; } = new(StringComparer.Ordinal);
}

internal sealed record DiscoveredDavEndpoint(Uri ServiceUri, DateTime AttemptedAtUtc);
