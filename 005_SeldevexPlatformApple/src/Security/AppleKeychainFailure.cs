namespace Seldevex.Platform.Apple.Security;

/// <summary>
/// Distinguishes why a keychain operation failed, so callers can react per cause.
/// </summary>
public enum AppleKeychainFailure
{
    Locked,
    InteractionRequired,
    Denied,
    MissingEntitlement,
    NativeFailure
}
