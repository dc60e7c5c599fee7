namespace Seldevex.Core.Services;

public interface IAgentPlanHost
{
}
