namespace Seldevex.Core.Services;

public interface IFolderService
{
}
