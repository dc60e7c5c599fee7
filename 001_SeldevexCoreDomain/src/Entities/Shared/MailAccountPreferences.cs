/*
 * Per-account preferences, linked by AccountId, holding the semantic indexing switch.
 */
namespace Seldevex.Core.Domain.Entities.Shared;

public class MailAccountPreferences
{
    public Guid Id { get; set; }
    public Guid AccountId { get; set; }
    public bool IsSemanticIndexingEnabled { get; set; }
}
