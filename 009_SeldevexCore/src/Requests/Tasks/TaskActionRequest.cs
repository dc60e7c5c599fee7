using System;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.Requests.Tasks;

/// <summary>
/// A change to a task or a task list, queued for the account's task synchronizer. Task and List hold the new state,
/// OriginalTask and OriginalList the state before the change.
/// </summary>
public sealed class TaskActionRequest : RequestBase, ITaskActionRequest
{
    public TaskActionRequest(Guid mailAccountId, TaskSynchronizerOperation operation, AccountTask newTask = null, AccountTask oldTask = null)
    {
        MailAccountId = mailAccountId;
        Operation = operation;
        Task = newTask;
        OriginalTask = oldTask;
    }

    public TaskActionRequest(Guid mailAccountId, TaskSynchronizerOperation operation, AccountTaskList list, AccountTask newTask = null, AccountTask oldTask = null, AccountTaskList originalList = null)
        : this(mailAccountId, operation, newTask, oldTask)
    {
        List = list;
        OriginalList = originalList;
    }

    public Guid MailAccountId { get; }
    public TaskSynchronizerOperation Operation { get; }
    public AccountTask Task { get; }
    public AccountTask OriginalTask { get; }
    public AccountTaskList List { get; }
    public AccountTaskList OriginalList { get; }

    public Guid? TaskListId => List?.Id ?? Task?.TaskListId ?? OriginalTask?.TaskListId;
    public Guid? TaskId => Task?.Id ?? OriginalTask?.Id;
    public Guid? TaskGroupId => List?.GroupId;
}
