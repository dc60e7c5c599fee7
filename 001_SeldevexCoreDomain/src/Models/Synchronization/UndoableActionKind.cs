/*
 * Kind of undoable action: mail or task.
 */
namespace Seldevex.Core.Domain.Models.Synchronization;

public enum UndoableActionKind
{
    Mail,
    Task
}
