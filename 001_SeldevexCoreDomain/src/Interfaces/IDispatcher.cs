/*
 * Runs an action on the UI thread and returns a Task.
 */
namespace Seldevex.Core.Domain.Interfaces;

public interface IDispatcher
{
    Task ExecuteOnUIThread(Action action);
}
