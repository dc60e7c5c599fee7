using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Mail;

public class MailCopy
{
    /// <summary>
    /// The provider's id of the copy.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// The local key of the copy.
    /// </summary>
    public Guid UniqueId { get; set; }

    public Guid FolderId { get; set; }

    /// <summary>
    /// Names the MIME file of the message.
    /// </summary>
    public Guid FileId { get; set; }

    public string Subject { get; set; }
    public string FromName { get; set; }
    public string FromAddress { get; set; }
    public DateTime CreationDate { get; set; }
    public bool IsRead { get; set; }
    public bool IsFlagged { get; set; }
    public bool IsDraft { get; set; }

    /// <summary>
    /// A draft that exists only on this device.
    /// </summary>
    public bool IsLocalDraft { get; set; }

    public MailItemType ItemType { get; set; }
    public string IntelligenceMetadata { get; set; }
    public MailAccount AssignedAccount { get; set; }
    public MailItemFolder AssignedFolder { get; set; }
}
