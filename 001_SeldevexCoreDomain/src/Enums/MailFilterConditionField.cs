/*
 * The mail field a MailFilterCondition tests; Sender is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum MailFilterConditionField
{
    Sender,
    SenderDomain,
    FromName,
    Subject,
    Body,
    HasAttachments,
    Importance
}
