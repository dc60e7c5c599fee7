/*
 * A class for a CardDAV address book's state; no members declared.
 */
namespace Seldevex.Core.Domain.Models.Synchronization;

public class CardDavAddressBookState
{
}
