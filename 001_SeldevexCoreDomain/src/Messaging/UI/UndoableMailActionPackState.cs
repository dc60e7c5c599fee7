/*
 * State of an undoable mail action pack: queued, undone or expired.
 */
namespace Seldevex.Core.Domain.Messaging.UI;

public enum UndoableMailActionPackState
{
    Queued,
    Undone,
    Expired
}
