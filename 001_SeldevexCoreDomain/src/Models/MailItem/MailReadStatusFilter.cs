namespace Seldevex.Core.Domain.Models.MailItem;

/// <summary>
/// Local saved-search read-state predicate.
/// </summary>
public enum MailReadStatusFilter
{
    /// <summary>
    /// All is zero, so a default filter applies no read-state predicate.
    /// </summary>
    All,
    Unread,
    Read
}
