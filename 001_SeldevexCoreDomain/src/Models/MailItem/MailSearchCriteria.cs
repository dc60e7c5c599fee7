using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.MailItem;

public sealed record MailSearchCriteria(
    string Query,
    SearchMode Mode,
    MailSearchScope Scope,
    MailSearchReach Reach,
    string FromText,
    string ToText,
    DateTime? DateFrom,
    DateTime? DateTo,
    bool HasAttachements,
    MailReadStatusFilter ReadStatus,
    bool FlaggedOnly,
    IReadOnlyList<Guid> FolderIds,
    IReadOnlyList<Guid> AccountIds)
{
    public MailSenderKind SenderKind { get; init; }

    /// <summary>
    /// Criteria that match every mail.
    /// </summary>
    public static MailSearchCriteria Empty { get; } = new(
        string.Empty, default, MailSearchScope.CurrentFolder, default, string.Empty, string.Empty,
        null, null, false, MailReadStatusFilter.All, false, [], []);
}
