using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.Domain.Models.Menus;

/// <summary>
/// A toolbar or menu command that runs a mail operation on the selected message.
/// </summary>
public sealed record MailOperationMenuItem(
    MailOperation Operation,
    bool IsEnabled,
    bool IsSecondaryMenuPreferred,
    MailOperationMenuPlacement Placement) : IMenuOperation
{
    public static MailOperationMenuItem Create(
        MailOperation operation,
        bool isEnabled,
        bool isSecondaryMenuPreferred,
        MailOperationMenuPlacement placement)
        => new(operation, isEnabled, isSecondaryMenuPreferred, placement);
}
