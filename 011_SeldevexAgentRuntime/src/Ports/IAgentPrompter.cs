using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Brain;

namespace Seldevex.Agent.Runtime.Ports;

/// <summary>
/// How an offered suggestion is shown.
/// </summary>
public interface IAgentPrompter
{
    /// <summary>
    /// True means the user accepted. Cancellation throws instead of returning.
    /// </summary>
    Task<bool> ProposeAsync(BrainProposal proposal, CancellationToken ct);
}
