/*
 * Result of a sign-in in an embedded browser; Success is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum EmbeddedBrowserAuthStatus
{
    Success,
    Canceled,
    Failed,
}
