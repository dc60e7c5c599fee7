namespace Seldevex.Core.Domain.Entities.Mail;

public class MailCopy
{
}
