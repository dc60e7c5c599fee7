using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Requests.Tasks;

/// <summary>
/// A change to one step of a task, queued for the task's account like every other task request.
/// </summary>
public sealed class TaskStepActionRequest : TaskActionRequest
{
    public TaskStepActionRequest(AccountTask task, AccountTaskStep step, TaskSynchronizerOperation operation, AccountTaskStep originalStep = null)
        : base(task.MailAccountId, operation, newTask: task)
    {
        Step = step;
        OriginalStep = originalStep;
    }
}
