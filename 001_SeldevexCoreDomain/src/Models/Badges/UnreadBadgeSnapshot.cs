/*
 * Empty class; it declares no fields, properties or methods.
 */
namespace Seldevex.Core.Domain.Models.Badges;

public class UnreadBadgeSnapshot
{
}
