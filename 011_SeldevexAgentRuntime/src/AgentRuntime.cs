/*
 * Builds one AgentBrain at construction from the given storage and optional time provider, then
 * shares that brain with every session it opens. InitializeAsync delegates to the brain's
 * LoadAsync, and each OpenSession call creates a new AgentSession over the same reader, queries,
 * clock, optional prompter and brain.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Session;

namespace Seldevex.Agent.Runtime;

public sealed class AgentRuntime : IAgentRuntime
{
    private readonly IReadingClient _reader;
    private readonly IAgentDomainQueries _queries;
    private readonly IAgentClock _clock;
    private readonly IAgentPrompter? _prompter;
    private readonly AgentBrain _brain;

    public AgentRuntime(IReadingClient reader, IAgentDomainQueries queries, IAgentBrainStorage storage, IAgentClock clock, IAgentPrompter? prompter = null, TimeProvider? time = null)
    {
        _reader = reader;
        _queries = queries;
        _clock = clock;
        _prompter = prompter;
        _brain = new AgentBrain(storage, time);
    }

    public IAgentBrain Brain => _brain;

    /// <summary>
    /// Exposes the concrete AgentBrain, the same instance that Brain returns as its interface.
    /// </summary>
    public AgentBrain BrainInternal => _brain;

    public Task InitializeAsync(CancellationToken ct) => _brain.LoadAsync(ct);

    public IAgentSession OpenSession(AgentSessionOptions? options = null) => new AgentSession(_reader, _queries, _brain, _clock, _prompter, options);
}
