using System;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// One relay <c>subscriptions[]</c> row from <c>GET /v1/account</c> or <c>POST /v1/devices/onboard</c>,
/// optionally merged with local Seldevex watch/mute state (<see cref="Interfaces.IPushRelayService.GetMailboxSnapshotsAsync"/>).
/// </summary>
/// <param name="AccountId">Local Seldevex mail account.</param>
/// <param name="SubscriptionId">Relay subscription id; null if this device does not list one yet.</param>
/// <param name="Status">
/// Relay <c>status</c> on this device row: <c>active</c>, <c>needs_reauth</c>, or <c>error</c>.
/// Other devices on the account may still report <c>active</c> while this device shows <c>needs_reauth</c>.
/// </param>
/// <param name="Muted">Mirrors <c>deviceMutes[this-device].enabled</c> from the relay.</param>
/// <param name="MonitoringReason">
/// Reason Seldevex should fall back to local/background sync: <c>needs_reauth</c>, <c>error</c>,
/// <c>relay_unavailable</c>, or <c>muted</c>. Null while monitoring is active.
/// </param>
/// <param name="LastErrorCode">Optional relay / provider error code, e.g. <c>provider_auth_failed</c> or <c>token_invalid</c>.</param>
public sealed record PushRelayMailboxSnapshot(
    Guid AccountId,
    Guid? SubscriptionId,
    string Status,
    bool Muted,
    string? MonitoringReason,
    string? LastErrorCode)
{
    /// <summary>
    /// True when either signal is present, so a row whose status still reads active but that
    /// carries provider_auth_failed is also treated as needing sign-in again. Both comparisons are
    /// exact and case-sensitive.
    /// </summary>
    public bool NeedsReauthentication => Status == "needs_reauth" || LastErrorCode == "provider_auth_failed";
}
