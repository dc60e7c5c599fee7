using Seldevex.Core.Domain.Entities.Mail;

namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// Raised with the mail copy whose content finished downloading.
/// </summary>
public record MailDownloadedMessage(MailCopy DownloadedMail) : UIMessageBase<MailDownloadedMessage>;
