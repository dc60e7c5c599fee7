/*
 * Task operations a synchronizer performs on groups, lists, tasks and steps, plus moving a list.
 */
namespace Seldevex.Core.Domain.Enums;

public enum TaskSynchronizerOperation
{
    CreateListGroup,
    UpdateListGroup,
    DeleteListGroup,
    MoveTaskList,
    CreateList,
    UpdateList,
    DeleteList,
    CreateTask,
    UpdateTask,
    DeleteTask,
    CreateStep,
    UpdateStep,
    DeleteStep,
}
