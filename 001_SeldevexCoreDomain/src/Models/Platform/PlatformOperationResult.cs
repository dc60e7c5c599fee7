/*
 * Pairs an operation status with an optional error message.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Platform;

/// (as h-f asked)
public sealed record PlatformOperationResult(PlatformOperationStatus Status, string? ErrorMessage = null)
{
    /// <summary>
    /// Only the Success status counts; ErrorMessage is not consulted here.
    /// </summary>
    public bool IsSuccess => Status == PlatformOperationStatus.Success;
}
