using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// Source defaults to Server, so callers raising local changes must pass it explicitly.
/// </summary>
public record MailAddedMessage(MailCopy AddedMail, EntityUpdateSource Source = EntityUpdateSource.Server) : UIMessageBase<MailAddedMessage>;
