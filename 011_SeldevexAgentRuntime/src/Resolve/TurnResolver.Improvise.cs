using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Agent.Runtime.Zero;
using Seldevex.Mail.Api.Contracts.Assistant;
using TT = Seldevex.Agent.Runtime.Plan.ToolTurn;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
}
