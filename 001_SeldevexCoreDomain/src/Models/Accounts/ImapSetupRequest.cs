using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Settings for one setup attempt; calendar, contacts, browser sign-in and native provider
/// detection are on unless the caller turns them off.
/// </summary>
public sealed record ImapSetupRequest
{
    public string Address { get; init; } = string.Empty;
    public bool DiscoverCalendar { get; init; } = true;
    public bool DiscoverContacts { get; init; } = true;
    public bool AllowBrowserSignIn { get; init; } = true;
    public SpecialImapProvider PreferredProvider { get; init; }
    public bool DetectsNativeProvider { get; init; } = true;
    /// <summary>
    /// Optional sink for findings reported while the route is worked out; null means nobody
    /// listens.
    /// </summary>
    public IProgress<AccountRouteFinding>? Findings { get; init; }
    public bool Pop3 { get; init; }
}
