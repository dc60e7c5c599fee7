namespace Seldevex.Core.Domain.Enums;

public enum TaskSynchronizationType
{
    Full,
    Incremental
}
