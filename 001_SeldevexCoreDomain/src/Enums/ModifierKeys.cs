/*
 * Bit flags for modifier keys; only None (0) is declared.
 */
namespace Seldevex.Core.Domain.Enums;

[Flags]
public enum ModifierKeys
{
    None = 0,
}
