namespace Seldevex.Core.Domain.Entities.Shared;

public class MailAccount
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public Guid? MergedInboxId { get; set; }
}
