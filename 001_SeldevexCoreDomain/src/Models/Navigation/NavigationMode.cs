/*
 * How a navigation happened: new page, back, forward or refresh.
 */
namespace Seldevex.Core.Domain.Models.Navigation;

public enum NavigationMode
{
    New,
    Back,
    Forward,
    Refresh
}
