using System.Text.Json;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Log;
using Seldevex.Agent.Runtime.Phenomenology;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Roster;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;
using TTState = Seldevex.Agent.Runtime.Plan.ToolTurnState;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
}
