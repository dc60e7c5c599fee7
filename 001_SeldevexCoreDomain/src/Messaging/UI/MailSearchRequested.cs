using Seldevex.Core.Domain.Models.Folders;
using Seldevex.Core.Domain.Models.MailItem;

namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// Search criteria apply only to the folders listed here.
/// </summary>
public sealed record MailSearchRequested(
    MailSearchCriteria Criteria,
    IReadOnlyList<IMailItemFolder> Folders);
