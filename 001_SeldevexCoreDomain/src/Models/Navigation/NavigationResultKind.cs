/*
 * What a navigation ended with: cancelled, saved or deleted.
 */
namespace Seldevex.Core.Domain.Models.Navigation;

public enum NavigationResultKind
{
    Cancelled,
    Saved,
    Deleted
}
