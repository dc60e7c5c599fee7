using System;

namespace Seldevex.Mail.Api.Contracts.Users;

/// <summary>
/// Both members are nullable, so this can describe a user with no recorded acceptance.
/// </summary>
public sealed record AppPolicyAcceptanceDto(
    int? AcceptedVersion,
    DateTimeOffset? AcceptedAtUtc);
