namespace Seldevex.Core.Domain.Models.MailItem;

/// <summary>
/// Defines whether a freshly opened saved search is local-only or may perform a bounded search.
/// </summary>
public enum MailSearchReach
{
    /// <summary>
    /// DownloadedOnly is zero, so a default search stays local.
    /// </summary>
    DownloadedOnly,
    IncludeServer
}
