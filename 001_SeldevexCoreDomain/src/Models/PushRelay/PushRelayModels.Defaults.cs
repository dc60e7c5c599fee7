using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.PushRelay;

public static class PushRelayDefaults
{
    public const string DefaultBaseUrl = "https://push-relay.example/";
    public const int DefaultMailboxLimit = 10;
    public const string OptInConfigurationKey = "PushRelay.OptIn";
    public const string StateConfigurationKey = "PushRelay.State";

    /// <summary>
    /// Compared with the stored accepted version, so raising it makes an earlier acceptance fall
    /// short.
    /// </summary>
    public const int PolicyVersion = 1;
    public const string PolicyAcceptedVersionConfigurationKey = "PushRelay.PolicyAcceptedVersion";
    public const string PolicyAcceptanceSourceConfigurationKey = "PushRelay.PolicyAcceptanceSource";
    public const string IntroductionPendingConfigurationKey = "PushRelay.IntroductionPending";

    /// <summary>
    /// Upper bound, in characters, for device text sent to the relay.
    /// </summary>
    public const int MaxDeviceTextLength = 64;
    /// <summary>
    /// Tokens are renewed this long before expiry, so a request never goes out on a token about to
    /// lapse.
    /// </summary>
    public static readonly TimeSpan TokenRenewalMargin = TimeSpan.FromMinutes(2);
}

public sealed record PushRelayDeviceCredential(
    Guid DeviceId,
    string Secret,
    string Platform,
    DeviceAttestationKind AttestationKind,
    string? AttestationKeyId,
    Guid? LinkedSeldevexUserId,
    DateTime CreatedUtc);
