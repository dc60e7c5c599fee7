/*
 * Platform settings; PushRelay is the only member.
 */
namespace Seldevex.Core.Domain.Enums;

public enum PlatformSetting
{
    PushRelay
}
