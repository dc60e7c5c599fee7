/*
 * Outcome of a platform operation; Success is the default value.
 */
namespace Seldevex.Core.Domain.Enums;

public enum PlatformOperationStatus
{
    Success,
    Failed,
    Cancelled,
}
