using System.Collections.Generic;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Wrapper for a device list reply; the list may be null if omitted.
/// </summary>
public sealed record RelayDeviceListDto(List<RelayDeviceDto> Devices);
