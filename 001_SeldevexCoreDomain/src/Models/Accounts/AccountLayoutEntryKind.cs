/*
 * Tells an account entry apart from a group entry in an account layout.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public enum AccountLayoutEntryKind
{
    Account,
    Group
}
