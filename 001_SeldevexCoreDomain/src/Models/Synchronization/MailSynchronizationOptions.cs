/*
 * Options for one mail synchronization run: the account, the run type from the enum below, and
 * folder ids.
 */
namespace Seldevex.Core.Domain.Models.Synchronization;

public class MailSynchronizationOptions
{
    public Guid AccountId { get; set; }
    public MailSynchronizationType Type { get; set; }
    public List<Guid> SynchronizationFolderIds { get; set; }
}

public enum MailSynchronizationType
{
    FullFolders,
    FoldersOnly,
    UpdateProfile
}
