/*
 * When a stored secure item may be read; Default is value 0.
 */
namespace Seldevex.Core.Domain.Enums;

public enum SecureItemAccess
{
    Default,
    WhenUnlocked
}
