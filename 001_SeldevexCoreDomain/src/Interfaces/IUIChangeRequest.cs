namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Request that has some UI changes upon execution.
/// When the UI changes are done, they must be reverted if request fails during the synchronization.
/// </summary>
public interface IUIChangeRequest
{
    /// <summary>
    /// Applies the UI changes to the UI.
    /// Should operate with UI only. No database changes.
    /// </summary>
    void ApplyUIChanges(IUIMessageSender sender);

    /// <summary>
    /// Reverts the UI changes to the UI of failed request.
    /// </summary>
    void RevertUIChanges(IUIMessageSender sender);
}
