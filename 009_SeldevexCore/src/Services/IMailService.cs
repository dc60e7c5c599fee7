namespace Seldevex.Core.Services;

public interface IMailService
{
}
