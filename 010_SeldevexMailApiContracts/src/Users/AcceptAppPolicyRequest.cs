using System.ComponentModel.DataAnnotations;

namespace Seldevex.Mail.Api.Contracts.Users;

/// <summary>
/// Version must be 1 to 10000. Source allows at most 32 characters and Platform at most 16.
/// </summary>
public sealed record AcceptAppPolicyRequest(
    [Range(1, 10000)] int Version,
    [Required][StringLength(32)] string Source,
    [Required][StringLength(16)] string Platform);
