using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Folders;

namespace Seldevex.Core.Domain.Entities.Mail;

public class MailItemFolder : IMailItemFolder
{
    public Guid Id { get; set; }
    public Guid MailAccountId { get; set; }
    public string RemoteFolderId { get; set; }
    public string FolderName { get; set; }
    public SpecialFolderType SpecialFolderType { get; set; }
    public bool IsSystemFolder { get; set; }
    public bool IsHidden { get; set; }

    /// <summary>
    /// Mail can be moved into the folder.
    /// </summary>
    public bool IsMoveTarget { get; set; } = true;

    /// <summary>
    /// The name shown for the folder.
    /// </summary>
    public string ResolvedDisplayName => FolderName;
}
