namespace Seldevex.Services.Interfaces;

public interface IMailProviderRegistry
{
}
