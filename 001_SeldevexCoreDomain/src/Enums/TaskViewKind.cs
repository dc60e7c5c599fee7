namespace Seldevex.Core.Domain.Enums;

/// <summary>
/// Which tasks of a list a read returns.
/// </summary>
public enum TaskViewKind
{
    AllTasks,
    Active,
}
