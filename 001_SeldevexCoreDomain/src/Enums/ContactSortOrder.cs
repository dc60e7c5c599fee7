/*
 * Contact order: by Name, the default, or by most recent interaction.
 */
namespace Seldevex.Core.Domain.Enums;

public enum ContactSortOrder
{
    Name,
    MostRecentInteraction,
}
