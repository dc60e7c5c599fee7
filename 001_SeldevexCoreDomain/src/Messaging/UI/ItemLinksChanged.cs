using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// Announces the item links that changed, passed as one read-only list.
/// </summary>
public record ItemLinksChanged(IReadOnlyList<ItemLink> Links) : UIMessageBase<ItemLinksChanged>;
