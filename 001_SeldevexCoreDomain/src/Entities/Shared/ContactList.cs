namespace Seldevex.Core.Domain.Entities.Shared;

/// <summary>
/// A contact group; a list tied to an address book holds only that book's contacts.
/// </summary>
public class ContactList
{
    public Guid Id { get; set; }
    public Guid? MailAccountId { get; set; }
    public Guid? AddressBookId { get; set; }
    public string Name { get; set; }
}
