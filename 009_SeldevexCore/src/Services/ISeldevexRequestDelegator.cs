namespace Seldevex.Core.Services;

public interface ISeldevexRequestDelegator
{
}
