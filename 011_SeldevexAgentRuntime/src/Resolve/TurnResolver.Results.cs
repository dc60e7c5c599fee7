using System.Text.Json;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
    sealed partial record PeopleResult(List<Recipient> People, string Words = null)
    { public static readonly PeopleResult Empty = new([], null); }

    /// <summary>
    /// Organisations recognised in the request, with full addresses and bare domains kept in
    /// separate lists; Words holds the request text that named them.
    /// </summary>
    sealed record OrgResult(List<string> Addresses, List<string> Domains, string Words);
}
