using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

public sealed record ExchangeRouteDetails(string EwsUrl, ExchangeAuthProbeResult AuthProbe)
{
    /// <summary>
    /// Modern auth counts only when the probe reports it and also names an authority; a probe
    /// claiming modern auth with a blank authority is treated as not modern.
    /// </summary>
    public bool IsModernAuth => AuthProbe.Capability == ExchangeAuthCapability.ModernAuthAvailable
                                && !string.IsNullOrWhiteSpace(AuthProbe.Authority);
}
