namespace Seldevex.Core.Services;

public interface IAppLockService
{
}
