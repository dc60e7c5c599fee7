/*
 * Relay device constants: lowercase attestation kind names, and uppercase error codes for
 * attestation, challenge, device link, revocation and creation-limit failures.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class RelayDeviceAttestationKinds
{
    /// <summary>
    /// None is the literal string none, not a missing value.
    /// </summary>
    public const string None = "none";
    public const string AppAttest = "appattest";
    public const string PlayIntegrity = "playintegrity";
    public const string BoundKey = "boundkey";
}

/// <summary>
/// Error codes use upper snake case, unlike the lowercase attestation kind strings above.
/// </summary>
public static class RelayDeviceErrorCodes
{
    public const string AttestationRequired = "ATTESTATION_REQUIRED";
    public const string AttestationInvalid = "ATTESTATION_INVALID";
    public const string ChallengeExpired = "CHALLENGE_EXPIRED";
    /// <summary>
    /// Uppercase, so as a string it does not equal PushRelayAuthReasons.DeviceRevoked.
    /// </summary>
    public const string DeviceRevoked = "DEVICE_REVOKED";
    public const string DeviceNotLinked = "DEVICE_NOT_LINKED";
    public const string DeviceNotFound = "DEVICE_NOT_FOUND";
    public const string DeviceCreationLimit = "DEVICE_CREATION_LIMIT";
    public const string AttestationUnavailable = "ATTESTATION_UNAVAILABLE";
}
