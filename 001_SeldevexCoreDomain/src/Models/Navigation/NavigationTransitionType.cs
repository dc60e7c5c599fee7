/*
 * Transition used on navigation: none, drill-in or entrance.
 */
namespace Seldevex.Core.Domain.Models.Navigation;

public enum NavigationTransitionType
{
    None,
    DrillIn,
    Entrance
}
