namespace Seldevex.Core.Domain.Models.MailItem;

/// <summary>
/// Date bounds available to saved mail searches.
/// </summary>
public enum MailSearchDateRange
{
    AnyTime,
    Today,
    LastSevenDays,
    LastThirtyDays,
    /// <summary>
    /// Custom takes bounds supplied separately; the others imply theirs, such as seven days.
    /// </summary>
    Custom
}
