/*
 * Priority of an AccountTask; None, value 0, is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum TaskPriority
{
    None,
    Low,
    Medium,
    High,
}
