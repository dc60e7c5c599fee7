using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Mail;

public class MailCopy
{
    public Guid Id { get; set; }
    public Guid UniqueId { get; set; }
    public Guid FolderId { get; set; }
    public Guid FileId { get; set; }
    public string Subject { get; set; }
    public string FromName { get; set; }
    public string FromAddress { get; set; }
    public DateTime CreationDate { get; set; }
    public bool IsDraft { get; set; }
    public bool IsLocalDraft { get; set; }
    public MailItemType ItemType { get; set; }
    public MailAccount AssignedAccount { get; set; }
    public MailItemFolder AssignedFolder { get; set; }
}
