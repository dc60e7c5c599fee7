using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Record equality compares Mailboxes by list reference, not by contents.
/// </summary>
public sealed record PushRelayRegistrationSnapshot(
    PushRelayAvailability Availability,
    bool IsOptInPlatform,
    bool IsUserOptedIn,
    Guid? DeviceId,
    bool HasPushToken,
    DateTime? LastCheckInUtc,
    DateTime? NextAttemptUtc,
    string? LastErrorCode,
    string? LastErrorDetail,
    List<PushRelayMailboxSnapshot> Mailboxes,
    int MailboxLimit,
    DateTime? LastTestPushUtc)
{
    /// <summary>
    /// Starts with no device, no token, no errors, no mailboxes, and a limit of ten.
    /// </summary>
    public static PushRelayRegistrationSnapshot Initial(PushRelayAvailability availability, bool isOptInPlatform, bool isUserOptedIn)
        => new(availability, isOptInPlatform, isUserOptedIn, null, false, null, null, null, null, [], 10, null);
}
