using System;

namespace Seldevex.Mail.Api.Contracts.Users;

/// <summary>
/// PayloadSha256 and PayloadLength describe the stored blob, so a client can compare without
/// downloading it.
/// </summary>
public sealed record UserAgentBrainStatusDto(
    long Revision,
    int FormatVersion,
    int PayloadLength,
    string PayloadSha256,
    DateTimeOffset CreatedUtc,
    DateTimeOffset UpdatedUtc,
    string? ClientAppVersion);

/// <summary>
/// Carries the server's current revision so the client can rebase after a conflict.
/// </summary>
public sealed record UserAgentBrainConflictDetailsDto(long CurrentRevision);
