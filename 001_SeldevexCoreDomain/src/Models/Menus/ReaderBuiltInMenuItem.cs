using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.Domain.Models.Menus;

/// <summary>
/// A reader toolbar command that acts on the reader itself rather than on the message.
/// </summary>
public sealed record ReaderBuiltInMenuItem(ReaderCommandAction Action, bool IsSecondaryMenuPreferred) : IMenuOperation
{
    public static ReaderBuiltInMenuItem Create(ReaderCommandAction action, bool isSecondaryMenuPreferred)
        => new(action, isSecondaryMenuPreferred);
}
