namespace Seldevex.Core.Domain.Entities.Mail;

/// <summary>
/// An address the account may send from.
/// </summary>
public class MailAccountAlias
{
    public Guid Id { get; set; }
    public Guid AccountId { get; set; }
    public string AliasAddress { get; set; }
    public bool IsPrimary { get; set; }
}
