namespace Seldevex.Core.Domain.Models.MailItem;

public class MailSearchCriteria
{
}
