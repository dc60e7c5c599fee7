namespace Seldevex.Core.Services;

public interface ISynchronizationManager
{
}
