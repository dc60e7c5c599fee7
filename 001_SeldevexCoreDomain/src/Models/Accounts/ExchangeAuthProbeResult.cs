/*
 * Record pairing a probed auth capability with an authority string.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

public sealed record ExchangeAuthProbeResult(ExchangeAuthCapability Capability, string Authority);
