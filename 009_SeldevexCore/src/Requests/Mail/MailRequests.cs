using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Requests.Mail;

/// <summary>
/// Sends a draft from one of the account's aliases; the sent copy goes to the Sent folder.
/// </summary>
public sealed record SendDraftPreparationRequest(MailCopy MailItem,
                                                 MailAccountAlias SendingAlias,
                                                 MailItemFolder SentFolder,
                                                 MailItemFolder DraftFolder,
                                                 MailAccountPreferences AccountPreferences,
                                                 string Base64MimeMessage);

/// <summary>
/// Gives a mail a category on the server (or takes it away), carrying the mail's other category names so the server
/// gets the whole set.
/// </summary>
public sealed class MailCategoryAssignmentRequest : RequestBase
{
    public MailCategoryAssignmentRequest(MailCopy mail, Guid categoryId, string categoryName, IEnumerable<string> existingCategoryNames, bool isAssigned)
    {
        Mail = mail;
        CategoryId = categoryId;
        CategoryName = categoryName;
        ExistingCategoryNames = existingCategoryNames?.ToList() ?? new List<string>();
        IsAssigned = isAssigned;
    }

    public MailCopy Mail { get; }
    public Guid CategoryId { get; }
    public string CategoryName { get; }
    public IReadOnlyList<string> ExistingCategoryNames { get; }
    public bool IsAssigned { get; }
}
