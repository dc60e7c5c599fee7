using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Authorization;
using Seldevex.Core.Domain.Models.Connectivity;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Outcome of working out a setup route. Collections default to empty and auth defaults to unknown
/// and not offered, so a not-found result is safe to read without null checks.
/// </summary>
public sealed class ImapSetupResolution
{
    public string Address { get; init; } = string.Empty;
    public string Domain { get; init; } = string.Empty;
    public ImapSetupSource Source { get; init; }
    public KnownImapProviderDefinition? Provider { get; init; }
    public CustomServerInformation? ServerInformation { get; init; }
    public string? IncomingHost { get; init; }
    public MailProviderType? NativeProvider { get; init; }
    public Uri? CalDavServiceUri { get; init; }
    public Uri? CardDavServiceUri { get; init; }
    public ImapAuthCapabilities AuthCapabilities { get; init; } = ImapAuthCapabilities.Unknown;
    public OAuthDiscoveryResult OAuthDiscovery { get; init; } = OAuthDiscoveryResult.NotOffered;
    public IReadOnlyList<ImapSignInOption> Options { get; init; } = [];
    public IReadOnlyList<KnownImapProviderRegion> Regions { get; init; } = [];
    public KnownImapProviderRegion? DefaultRegion { get; init; }
    public bool RequiresLoginAddress { get; init; }
    public bool IsPop3 { get; init; }
    /// <summary>
    /// Found means either a known provider or explicit server details; the hosts, regions and
    /// options alone do not count.
    /// </summary>
    public bool IsFound => Provider is not null || ServerInformation is not null;

    public static ImapSetupResolution NotFound(string address, string domain)
        => new() { Address = address, Domain = domain, Source = ImapSetupSource.None };
}
