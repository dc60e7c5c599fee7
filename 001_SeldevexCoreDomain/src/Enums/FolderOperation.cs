/*
 * Actions on a folder: mark all read, empty, rename, pin, unpin.
 */
namespace Seldevex.Core.Domain.Enums;

public enum FolderOperation
{
    MarkAllAsRead,
    Empty,
    Rename,
    Pin,
    UnPin,
}
