using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Input to the address lookup; discovery of calendar, contacts and browser sign-in are all on
/// unless turned off.
/// </summary>
public sealed record AccountRouteRequest
{
    public string Address { get; init; } = string.Empty;
    public IProgress<AccountRouteFinding>? Findings { get; init; }
    public bool DiscoverCalendar { get; init; } = true;
    public bool DiscoverContacts { get; init; } = true;
    public bool AllowBrowserSignIn { get; init; } = true;
    /// <summary>
    /// When set, this route is used instead of the one the lookup would pick.
    /// </summary>
    public AccountRoute? ForceRoute { get; init; }
    public SpecialImapProvider ForcedImapProvider { get; init; }
    public bool ForcePop3 { get; init; }
}
