/*
 * Who manages a MailFilter; User is the only member.
 */
namespace Seldevex.Core.Domain.Enums;

public enum MailFilterManagementType
{
    User,
}
