/*
 * Exposes the platform's primary command modifier and a Shift-key check.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Interfaces;

public interface IShortcutPlatformService
{
    ModifierKeys PrimaryCommandModifier { get; }

    bool IsShiftKeyPressed();
}
