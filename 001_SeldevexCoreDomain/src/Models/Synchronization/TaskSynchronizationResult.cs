namespace Seldevex.Core.Domain.Models.Synchronization;

public class TaskSynchronizationResult
{
}
