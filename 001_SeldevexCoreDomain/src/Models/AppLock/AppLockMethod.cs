namespace Seldevex.Core.Domain.Models.AppLock;

/// <summary>
/// The two ways to get into the app once a lock is set: type the PIN, or use the platform's biometric prompt
/// (Touch ID / Windows Hello / Android biometrics) with the Keychain item or system AEAD key that protects the unlock
/// token. A PIN must always exist - biometrics are only ever an added, opt-in selection and never a substitute for
/// it.
/// </summary>
public enum AppLockMethod
{
    /// <summary>
    /// Pin is zero, so an unset method falls back to the required PIN.
    /// </summary>
    Pin,
    Biometric
}
