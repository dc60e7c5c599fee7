/*
 * Builds a keychain failure whose message holds both the failure kind and the OSStatus, also kept
 * as properties.
 */
using System;

namespace Seldevex.Platform.Apple.Security;

public sealed partial class AppleKeychainException
{
    public AppleKeychainException(AppleKeychainFailure failure, int status)
        : base($"Keychain operation failed: {failure} (OSStatus {status}).")
    {
        Failure = failure;
        Status = status;
    }
}
