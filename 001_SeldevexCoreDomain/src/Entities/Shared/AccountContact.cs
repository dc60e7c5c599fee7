/*
 * Models a contact of an account within an address book, with its categories both as ids and as
 * MailCategory objects, plus its email addresses and phone numbers. All four lists start empty
 * rather than null, so new instances can be enumerated or added to at once.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Shared;

public class AccountContact
{
    public Guid Id { get; set; }
    public Guid MailAccountId { get; set; }
    public Guid AddressBookId { get; set; }
    public ContactSourceKind SourceKind { get; set; }
    public string DisplayName { get; set; }
    public bool IsFavorite { get; set; }
    public List<Guid> CategoryIds { get; set; } = [];
    public List<Seldevex.Core.Domain.Entities.Mail.MailCategory> Categories { get; set; } = [];
    public List<ContactEmailAddress> EmailAddresses { get; set; } = [];
    public List<ContactPhoneNumber> PhoneNumbers { get; set; } = [];

    /// <summary>
    /// The address marked primary, else the first one; null for a contact without addresses.
    /// </summary>
    public string PrimaryEmailAddress
        => (EmailAddresses?.FirstOrDefault(address => address.IsPrimary) ?? EmailAddresses?.FirstOrDefault())?.Address;
}
