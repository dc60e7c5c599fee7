namespace Seldevex.Core.Domain.Enums;

public enum ContactSynchronizerOperation
{
    CreateContact,
    UpdateContact,
    DeleteContact,
    UpdateContactListMembers,
}
