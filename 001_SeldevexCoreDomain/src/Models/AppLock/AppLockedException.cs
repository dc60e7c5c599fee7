/*
 * Exception with the fixed message "The app is locked." and nothing more.
 */
namespace Seldevex.Core.Domain.Models.AppLock;

public class AppLockedException : Exception
{
    public AppLockedException() : base("The app is locked.")
    {
    }
}
