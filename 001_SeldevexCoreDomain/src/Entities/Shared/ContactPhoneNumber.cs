/*
 * Holds one phone number of a contact, linked by ContactId, with its kind and primary flag.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Shared;

public class ContactPhoneNumber
{
    public Guid Id { get; set; }
    public Guid ContactId { get; set; }
    public string Number { get; set; }
    public ContactPhoneKind Kind { get; set; }
    public bool IsPrimary { get; set; }
}
