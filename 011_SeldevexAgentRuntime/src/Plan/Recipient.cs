namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// A person a step writes to, invites or filters on: an address and, when known, a display name.
/// </summary>
public sealed record Recipient(string Address, string? Name = null);
