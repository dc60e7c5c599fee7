/*
 * Names a merged inbox; MailAccount.MergedInboxId points to its Id.
 */
namespace Seldevex.Core.Domain.Entities.Mail;

public class MergedInbox
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
