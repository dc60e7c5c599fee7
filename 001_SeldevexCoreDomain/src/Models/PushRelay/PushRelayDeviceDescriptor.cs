namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Plain device metadata; no field is optional, all three are strings.
/// </summary>
public sealed record PushRelayDeviceDescriptor(string Platform, string Name, string OsVersion);
