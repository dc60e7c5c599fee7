using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Session;

namespace Seldevex.Agent.Runtime;

/// <summary>
/// Entry point. One brain is shared across sessions.
/// </summary>
public interface IAgentRuntime
{
    IAgentSession OpenSession(AgentSessionOptions? options = null);

    IAgentBrain Brain { get; }

    /// <summary>
    /// InitializeAsync runs before sessions are used.
    /// </summary>
    Task InitializeAsync(CancellationToken ct);
}
