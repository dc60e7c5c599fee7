/*
 * Result of checking a PIN: success, wrong, or throttled.
 */
namespace Seldevex.Core.Domain.Models.AppLock;

public enum AppLockPinVerificationStatus
{
    Success,
    Wrong,
    Throttled
}
