using Seldevex.Core.Domain.Models.Folders;

namespace Seldevex.Core.Domain.Models.MailItem;

/// <summary>
/// Which mails of which folders a mail list (or a fetch) shows.
/// </summary>
public class MailListInitializationOptions
{
    public MailListInitializationOptions(IReadOnlyList<IMailItemFolder> folders)
    {
        Folders = folders ?? [];
    }

    public IReadOnlyList<IMailItemFolder> Folders { get; }
    public string Sender { get; init; }
    public string SearchQuery { get; init; }
    public DateTimeOffset? ReceivedAfterUtc { get; init; }
    public DateTimeOffset? ReceivedBeforeUtc { get; init; }
    public bool RequireAttachments { get; init; }
    public MailReadStatusFilter ReadStatus { get; init; }
    public bool RequireFlagged { get; init; }
    public bool ExcludeDrafts { get; init; }
    public int ItemsPerPage { get; init; }
}

/// <summary>
/// Where the next page of a mail fetch starts; opaque to the caller.
/// </summary>
public sealed record MailFetchCursor(string Value);
