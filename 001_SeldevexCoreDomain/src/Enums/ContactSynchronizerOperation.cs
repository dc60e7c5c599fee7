/*
 * Contact operations a synchronizer performs, including updates to list membership.
 */
namespace Seldevex.Core.Domain.Enums;

public enum ContactSynchronizerOperation
{
    CreateContact,
    DeleteContact,
    UpdateContactListMembers,
}
