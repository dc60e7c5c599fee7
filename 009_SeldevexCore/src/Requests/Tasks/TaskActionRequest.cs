using System;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.Requests.Tasks;

/// <summary>
/// A change to a task, a task step, a task list or a list group, queued for the account's task synchronizer. Task, Step,
/// List and Group hold the new state, the Original* members the state before the change.
/// </summary>
public class TaskActionRequest : RequestBase, ITaskActionRequest
{
    public TaskActionRequest(Guid mailAccountId, TaskSynchronizerOperation operation, AccountTask newTask = null, AccountTask oldTask = null)
    {
        MailAccountId = mailAccountId;
        Operation = operation;
        Task = newTask;
        OriginalTask = oldTask;
    }

    public TaskActionRequest(Guid mailAccountId, TaskSynchronizerOperation operation, AccountTaskList list, AccountTaskListGroup group = null, AccountTaskListGroup originalGroup = null, AccountTaskList originalList = null)
        : this(mailAccountId, operation)
    {
        List = list;
        Group = group;
        OriginalGroup = originalGroup;
        OriginalList = originalList;
    }

    public Guid MailAccountId { get; }
    public TaskSynchronizerOperation Operation { get; }
    public AccountTask Task { get; }
    public AccountTask OriginalTask { get; }
    public AccountTaskStep Step { get; protected init; }
    public AccountTaskStep OriginalStep { get; protected init; }
    public AccountTaskList List { get; }
    public AccountTaskList OriginalList { get; }
    public AccountTaskListGroup Group { get; }
    public AccountTaskListGroup OriginalGroup { get; }

    public Guid? TaskListId => List?.Id ?? OriginalList?.Id ?? Task?.TaskListId ?? OriginalTask?.TaskListId;
    public Guid? TaskId => Task?.Id ?? OriginalTask?.Id;
    public Guid? TaskGroupId => Group?.Id ?? OriginalGroup?.Id ?? List?.GroupId;
}
