using System;
using System.ComponentModel.DataAnnotations;

namespace Seldevex.Mail.Api.Contracts.Admin
{
    /// <summary>
    /// Request to warn or ban a user.
    /// </summary>
    public sealed record ModerateUserRequest(
        [Required]
        [StringLength(64)]
        string ReasonCode,
        [StringLength(1024)]
        string ReasonNote);

    /// <summary>
    /// User lookup result returned by the admin API.
    /// </summary>
    public sealed record AdminUserResultDto(
        Guid UserId,
        string Email,
        string AccountStatus,
        DateTimeOffset CreatedUtc);

    /// <summary>
    /// Moderation action result returned by warn/ban endpoints.
    /// </summary>
    public sealed record ModerationActionResultDto(
        string Action,
        string ReasonCode,
        string ReasonNote,
        Guid? ActorUserId,
        DateTimeOffset CreatedUtc);
}
