namespace Seldevex.Services.Interfaces;

public interface IMailProviderModule
{
}
