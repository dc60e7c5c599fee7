namespace Seldevex.Core.Domain.Entities.Mail;

/// <summary>
/// A user category (label) of an account, given to mails and contacts.
/// </summary>
public class MailCategory
{
    public Guid Id { get; set; }
    public Guid MailAccountId { get; set; }
    public string Name { get; set; }
    public string ColorHex { get; set; }
}
