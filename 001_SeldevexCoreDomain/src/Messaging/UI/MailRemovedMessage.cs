using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// Source defaults to Server, so removals made locally must say so explicitly.
/// </summary>
public record MailRemovedMessage(MailCopy RemovedMail, EntityUpdateSource Source = EntityUpdateSource.Server) : UIMessageBase<MailRemovedMessage>;
