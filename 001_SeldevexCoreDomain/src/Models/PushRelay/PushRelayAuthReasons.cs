namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Reason values are lowercase snake case. They differ from RelayDeviceErrorCodes: device_revoked
/// here versus DEVICE_REVOKED there, so an ordinal comparison between the two never matches.
/// </summary>
public static class PushRelayAuthReasons
{
    /// <summary>
    /// Seldevex has an auth config but no usable session (signed out, or never
    /// signed in on this device). Distinct from the two reasons below so the
    /// UI can present "sign in" rather than "your subscription lapsed".
    /// </summary>
    public const string AuthRequired = "auth_required";

    /// <summary>
    /// A credential was presented but rejected, unlike AuthRequired, where none is usable.
    /// </summary>
    public const string AuthInvalid = "auth_invalid";
    public const string TokenExpired = "token_expired";

    /// <summary>
    /// An administrator revoked this device (Account Security panel), or its
    /// credential bound to a different device has been redeemed. The mailbox is
    /// not immediately stopped: the backend's continuous device attestation
    /// downgrades it to poll-only after the revocation grace period.
    /// </summary>
    public const string DeviceRevoked = "device_revoked";

    /// <summary>
    /// Seldevex signed in but has not (re)linked this device to the desktop helper
    /// yet — symptom of a fresh helper database (e.g. after an auto-update that
    /// wiped local state) or of the user choosing a different account in the
    /// auth window. Distinguishes "no device record exists, but that's
    /// recoverable" from the credential-rejection reasons above.
    /// </summary>
    public const string DeviceIdRequired = "device_id_required";
}
