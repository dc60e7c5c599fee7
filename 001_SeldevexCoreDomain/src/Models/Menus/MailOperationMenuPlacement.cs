/*
 * Where a mail operation command appears; Menu is its only value.
 */
namespace Seldevex.Core.Domain.Models.Menus;

public enum MailOperationMenuPlacement
{
    Menu,
}
