using System;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.Requests.Tasks;

/// <summary>
/// A change to one step of a task, queued for the task's account.
/// </summary>
public sealed class TaskStepActionRequest : RequestBase, ITaskActionRequest
{
    public TaskStepActionRequest(AccountTask task, AccountTaskStep step, TaskSynchronizerOperation operation, AccountTaskStep originalStep = null)
    {
        Task = task;
        Step = step;
        Operation = operation;
        OriginalStep = originalStep;
    }

    public AccountTask Task { get; }
    public AccountTaskStep Step { get; }
    public AccountTaskStep OriginalStep { get; }
    public TaskSynchronizerOperation Operation { get; }

    public Guid MailAccountId => Task.MailAccountId;
    public Guid? TaskListId => Task.TaskListId;
    public Guid? TaskId => Task.Id;
    public Guid? TaskGroupId => null;
}
