using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Mail;

namespace Seldevex.Core.Services;

public interface ISynchronizationManager
{
    Task DownloadMimeMessageAsync(MailCopy mailCopy, Guid accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes back the latest queued change of the account; false when there was nothing to undo.
    /// </summary>
    Task<bool> UndoLatestQueuedAction(Guid accountId);
}
