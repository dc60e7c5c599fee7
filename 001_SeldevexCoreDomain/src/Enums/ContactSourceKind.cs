/*
 * Where a contact is kept; LocalAddressBook is the only member.
 */
namespace Seldevex.Core.Domain.Enums;

public enum ContactSourceKind
{
    LocalAddressBook,
}
