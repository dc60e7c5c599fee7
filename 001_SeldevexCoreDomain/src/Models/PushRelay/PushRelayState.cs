using System;
using System.Collections.Generic;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Implementation detail of <see cref="Interfaces.IPushRelayService"/>. Persisted by
/// <see cref="Interfaces.IAccountPreferenceService"/> under the <see cref="Enums.PreferenceKeys.PushRelay"/> key
/// so the Settings UI can read it without going through the HTTP layer.
///
/// Tracks state that is local-only and useful in the UI: when we last checked in, whether the user has
/// authorized notifications on their device. The server's <c>last_seen_utc</c> is not duplicated here.
/// </summary>
public sealed class PushRelayState
{
    /// <summary>True iff the user has consented to receive push sync nudges (onboarding step 3).</summary>
    public bool UserOptIn { get; set; }

    /// <summary>Last time we successfully checked in with the relay server. Null until the first check-in.</summary>
    public DateTime? LastCheckInUtc { get; set; }

    /// <summary>When the next login/set/check-in/subscription HTTP call may happen (UTC).</summary>
    public DateTime? NextAttemptUtc { get; set; }

    /// <summary>Consecutive failures for backoff; cleared on success.</summary>
    public int FailureCount { get; set; }

    /// <summary>Seldevex error code from <see cref="SeldevexRequestException.Code"/>; null on success.</summary>
    public string? LastErrorCode { get; set; }

    /// <summary>Optional detail/debug text from <see cref="SeldevexRequestException"/>; null on success.</summary>
    public string? LastErrorDetail { get; set; }

    /// <summary>SHA-256 of the last push token uploaded; null after sign-out or success.</summary>
    public string? LastPushTokenHash { get; set; }

    /// <summary>Last value sent as the relay <c>appVersion</c> JSON field.</summary>
    public string? LastAppVersion { get; set; }

    /// <summary>Last value sent as the relay <c>appBuild</c> JSON field.</summary>
    public string? LastAppBuild { get; set; }

    /// <summary>Last value sent as the relay <c>locale</c> JSON field.</summary>
    public string? LastLocale { get; set; }

    /// <summary>Last value sent as the relay <c>name</c> (registered device / install label) JSON field.</summary>
    public string? LastName { get; set; }

    /// <summary>Last value sent as the relay <c>osVersion</c> JSON field.</summary>
    public string? LastOsVersion { get; set; }

    /// <summary>SHA-256 of the socket public SPKI key last uploaded.</summary>
    public string? LastSocketKeyHash { get; set; }

    /// <summary>Set true when the relay reports <c>platform_not_supported_by_relay</c>; no further onboard attempts until reset.</summary>
    public bool PlatformRejected { get; set; }

    /// <summary>
    /// The app version in effect when <see cref="PlatformRejected"/> was last set.
    /// Used to automatically unblock after the user upgrades Seldevex (the relay manifest may have added the platform).
    /// </summary>
    public string? PlatformRejectedAppVersion { get; set; }

    /// <summary>Throttle for <see cref="Interfaces.IPushRelayService.SendTestPushAsync"/> (one per hour).</summary>
    public DateTime? LastTestPushUtc { get; set; }

    /// <summary>
    /// Per-device mailbox sync cap from the relay (<c>account</c>), updated with each
    /// <c>/v1/account</c>, <c>/v1/devices/onboard</c>, or test-push response. Used by the Background task debug page.
    /// </summary>
    public int? MailboxLimit { get; set; }

    /// <summary>
    /// Desired mailbox registrations keyed by local account ID. Relay subscription IDs are only references
    /// to the relay-owned credential registration and are not used as Seldevex's local mailbox key.
    /// </summary>
    public Dictionary<Guid, PushRelayMailboxRegistration> Mailboxes { get; set; } = [];
}

/// <summary>
/// One saved mailbox registration, stored as a value in PushRelayState.Mailboxes under the local
/// account ID rather than under the relay subscription ID.
/// </summary>
public sealed class PushRelayMailboxRegistration
{
    /// <summary>
    /// Reference to the relay-owned registration; null until the relay has assigned one for this
    /// mailbox.
    /// </summary>
    public Guid? SubscriptionId { get; set; }
    /// <summary>
    /// Kept alongside the subscription so a later comparison can tell whether the registered
    /// credential has changed.
    /// </summary>
    public string? CredentialFingerprint { get; set; }
    /// <summary>
    /// Relay status text as received; kept as a plain string, so values outside the known set are
    /// stored unchanged.
    /// </summary>
    public string? Status { get; set; }
    /// <summary>
    /// Local copy of whether this device has muted relay pushes for the mailbox.
    /// </summary>
    public bool Muted { get; set; }
    /// <summary>
    /// Reason to fall back to local or background sync; null while relay monitoring is active,
    /// matching the snapshot's MonitoringReason.
    /// </summary>
    public string? MonitoringReason { get; set; }
    /// <summary>
    /// Free-form text paired with MonitoringReason, kept for display only.
    /// </summary>
    public string? MonitoringMessage { get; set; }
    /// <summary>
    /// Per-mailbox error code, separate from the install-wide PushRelayState.LastErrorCode.
    /// </summary>
    public string? LastErrorCode { get; set; }
    /// <summary>
    /// Not nullable, so an entry that was never stamped holds DateTime.MinValue.
    /// </summary>
    public DateTime UpdatedUtc { get; set; }
}
