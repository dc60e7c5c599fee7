using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Models.MailItem;
using Seldevex.Services.Models.MailItem;

namespace Seldevex.Core.Services;

/// <summary>
/// The application's stored mail.
/// </summary>
public interface IMailService
{
    Task<MailCopy> GetSingleMailItemAsync(Guid uniqueId);

    Task UpdateMailAsync(MailCopy mailCopy);

    /// <summary>
    /// One page of the mails the options select; a null cursor asks for the first page.
    /// </summary>
    Task<MailFetchPage> FetchMailPageAsync(MailListInitializationOptions options, MailFetchCursor cursor, CancellationToken cancellationToken);

    /// <summary>
    /// Places a new draft in the account's Drafts folder and returns its copy with the base64 MIME of the message.
    /// </summary>
    Task<(MailCopy DraftMailCopy, string DraftBase64MimeMessage)> CreateDraftAsync(Guid accountId, DraftCreationOptions draftCreationOptions);

    Task ChangePinnedStatusAsync(IEnumerable<Guid> uniqueIds, bool isPinned);
}

/// <summary>
/// A page of <see cref="IMailService.FetchMailPageAsync"/>.
/// </summary>
public sealed record MailFetchPage(IReadOnlyList<MailCopy> Items, bool HasMore, MailFetchCursor NextCursor);
