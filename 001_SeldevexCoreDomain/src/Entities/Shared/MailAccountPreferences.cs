namespace Seldevex.Core.Domain.Entities.Shared;

public class MailAccountPreferences
{
    public bool IsSemanticIndexingEnabled { get; set; }
}
