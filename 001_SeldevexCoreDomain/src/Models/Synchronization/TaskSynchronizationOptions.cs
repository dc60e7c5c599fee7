/*
 * Holds only the type of task synchronization to run.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Synchronization;

public class TaskSynchronizationOptions
{
    public TaskSynchronizationType Type { get; set; }
}
