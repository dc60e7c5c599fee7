namespace Seldevex.Core.Services;

public interface IAccountService
{
}
