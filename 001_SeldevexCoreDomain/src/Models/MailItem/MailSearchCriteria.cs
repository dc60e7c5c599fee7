/*
 * Holds every option of a mail search as one record; SenderKind is set by initializer and defaults
 * to All.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.MailItem;

/// <summary>
/// What a mail search asks for. Empty holds the defaults of a new search.
/// </summary>
public record MailSearchCriteria(
    string Query,
    SearchMode Mode,
    MailSearchScope Scope,
    MailSearchReach Reach,
    string FromText,
    string ToText,
    DateTimeOffset? DateFrom,
    DateTimeOffset? DateTo,
    bool HasAttachements,
    MailReadStatusFilter ReadStatus,
    bool FlaggedOnly,
    IReadOnlyList<Guid> FolderIds,
    IReadOnlyList<Guid> AccountIds)
{
    public MailSenderKind SenderKind { get; init; } = MailSenderKind.All;

    /// <summary>
    /// Empty is one shared instance with blank texts, simple mode, current folder, downloaded mails
    /// only, no dates, all read states and empty folder and account lists. Record equality compares
    /// those lists by reference.
    /// </summary>
    public static MailSearchCriteria Empty { get; } = new(
        string.Empty, SearchMode.Simple, MailSearchScope.CurrentFolder, MailSearchReach.DownloadedOnly,
        string.Empty, string.Empty, null, null, false, MailReadStatusFilter.All, false, [], []);
}
