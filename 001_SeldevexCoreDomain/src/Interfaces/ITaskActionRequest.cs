/*
 * A task request that is also a client message and UI-change request, naming an account plus
 * optional list, task or group.
 */
using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Interfaces;

public interface ITaskActionRequest : IRequestBase, IClientMessage, IUIChangeRequest
{
    Guid MailAccountId { get; }
    Guid? TaskListId { get; }
    Guid? TaskId { get; }
    Guid? TaskGroupId { get; }
    TaskSynchronizerOperation Operation { get; }
}
