/*
 * Phone number kinds; Mobile is the only member and the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum ContactPhoneKind
{
    Mobile,
}
