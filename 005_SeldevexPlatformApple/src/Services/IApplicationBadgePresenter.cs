namespace Seldevex.Platform.Apple.Services;

public interface IApplicationBadgePresenter
{
    /// <summary>
    /// Shows the given count as the application's badge.
    /// </summary>
    void ShowBadge(int count);
}
