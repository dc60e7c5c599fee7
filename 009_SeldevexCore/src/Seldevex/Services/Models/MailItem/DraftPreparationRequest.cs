using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Services.Models.MailItem;

/// <summary>
/// A new draft to queue on the server: its local copy, its MIME in base64 and what it answers.
/// </summary>
public sealed record DraftPreparationRequest(MailAccount Account, MailCopy CreatedLocalDraftCopy, string Base64LocalDraftMimeMessage, DraftCreationReason Reason, MailCopy ReferenceMailCopy);
