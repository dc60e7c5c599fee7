using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.Domain.Models.Settings;

public static class SettingAvailability
{
    /// <summary>
    /// Whether this platform offers the setting at all.
    /// </summary>
    public static bool IsAvailable(PlatformSetting setting, IPlatformCapabilities capabilities) => setting switch
    {
        PlatformSetting.PushRelay => capabilities.PushRelay,
        _ => false,
    };
}
