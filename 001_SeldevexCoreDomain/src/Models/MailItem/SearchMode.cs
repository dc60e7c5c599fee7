namespace Seldevex.Core.Domain.Models.MailItem;

public enum SearchMode
{
    Boolean
}
