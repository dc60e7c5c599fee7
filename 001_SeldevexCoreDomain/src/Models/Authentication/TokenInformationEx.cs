/*
 * Empty class with no members; an instance holds nothing.
 */
namespace Seldevex.Core.Domain.Models.Authentication;

public class TokenInformationEx
{
}
