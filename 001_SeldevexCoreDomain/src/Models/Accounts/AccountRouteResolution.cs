using System;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Outcome of one lookup; Support defaults to None, so an unset result claims no capability.
/// </summary>
public sealed class AccountRouteResolution
{
    public string Address { get; init; } = string.Empty;
    public string Domain { get; init; } = string.Empty;
    public AccountRoute Route { get; init; }
    public AccountRouteEvidence Evidence { get; init; }
    public AccountRouteSupport Support { get; init; } = AccountRouteSupport.None;
    public string? MxHost { get; init; }
    public string? ImapHost { get; init; }
    public string? ProviderDisplayName { get; init; }
    public string? OrganizationName { get; init; }
    public bool WasMicrosoftAsked { get; init; }
    public ImapSetupResolution? Imap { get; init; }
    public ExchangeRouteDetails? Exchange { get; init; }
    /// <summary>
    /// Manual and timed-out results may still carry partial hosts and elapsed time.
    /// </summary>
    public bool IsManual { get; init; }
    public bool IsTimedOut { get; init; }
    public TimeSpan Elapsed { get; init; }
}
