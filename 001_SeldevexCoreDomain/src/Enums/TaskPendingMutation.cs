namespace Seldevex.Core.Domain.Enums;

/// <summary>
/// A local change of a task list or step that the server has not received yet.
/// </summary>
public enum TaskPendingMutation
{
    None
}
