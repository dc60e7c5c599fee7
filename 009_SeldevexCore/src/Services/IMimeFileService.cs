namespace Seldevex.Core.Services;

public interface IMimeFileService
{
}
