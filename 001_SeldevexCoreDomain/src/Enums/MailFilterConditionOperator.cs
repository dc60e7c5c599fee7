/*
 * How a MailFilterCondition compares its field with its Value.
 */
namespace Seldevex.Core.Domain.Enums;

public enum MailFilterConditionOperator
{
    Equals,
    NotEquals,
    Contains,
    NotContains,
    StartsWith,
    EndsWith,
}
