namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// Carries the indicator ids this account excludes, as a read-only list for subscribers.
/// </summary>
public sealed record IntelligenceVisibilityChanged(
    Guid LocalAccountId,
    IReadOnlyList<string> ExcludedIndicatorIds) : UIMessageBase<IntelligenceVisibilityChanged>;
