using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.MailItem;

/// <summary>
/// A mail action the user took on some mails, before it is turned into requests for their accounts.
/// </summary>
public class MailOperationPreperationRequest
{
    public MailOperationPreperationRequest(MailOperation action, IEnumerable<MailCopy> mailItems, bool toggleExecution = false, MailItemFolder moveTargetFolder = null)
    {
        Action = action;
        MailItems = mailItems?.ToList() ?? new List<MailCopy>();
        ToggleExecution = toggleExecution;
        MoveTargetFolder = moveTargetFolder;
    }

    public MailOperation Action { get; }
    public IReadOnlyList<MailCopy> MailItems { get; }
    public bool ToggleExecution { get; }
    public MailItemFolder MoveTargetFolder { get; }
}
