namespace Seldevex.Core.Services;

public interface IContactService
{
}
