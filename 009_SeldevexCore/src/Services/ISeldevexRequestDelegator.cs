using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Contacts;
using Seldevex.Core.Domain.Models.Folders;
using Seldevex.Core.Domain.Models.MailItem;
using Seldevex.Core.Requests.Contact;
using Seldevex.Core.Requests.Folder;
using Seldevex.Core.Requests.Mail;
using Seldevex.Services.Models.MailItem;

namespace Seldevex.Core.Services;

/// <summary>
/// Hands the user's changes to the synchronizers: preparation requests are turned into queued requests of their
/// account, and prepared requests are queued as they are.
/// </summary>
public interface ISeldevexRequestDelegator
{
    Task<SeldevexRequestDelegationResult> ExecuteAsync(CalendarOperationPreparationRequest request);

    Task<SeldevexRequestDelegationResult> ExecuteAsync(FolderOperationPreperationRequest request);

    Task<SeldevexRequestDelegationResult> ExecuteAsync(ContactOperationPreparationRequest request);

    Task ExecuteAsync(IEnumerable<ContactOperationPreparationRequest> requests);

    Task ExecuteAsync(DraftPreparationRequest request);

    Task ExecuteAsync(SendDraftPreparationRequest request);

    /// <summary>
    /// Queues already built requests of one account.
    /// </summary>
    Task ExecuteAsync(Guid accountId, IEnumerable<IRequestBase> requests);

    Task<SeldevexRequestDelegationResult> ExecuteWithResultAsync(MailOperationPreperationRequest request);

    /// <summary>
    /// Applies a change that stays on this device.
    /// </summary>
    Task ExecuteLocalAsync(ApplicationLocalContactRequest request);
}
