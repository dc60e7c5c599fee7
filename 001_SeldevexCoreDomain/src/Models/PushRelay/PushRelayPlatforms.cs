/*
 * Lowercase platform strings for the push relay: iOS, macOS, Android and Windows.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class PushRelayPlatforms
{
    public const string Ios = "ios";
    public const string MacOS = "macos";
    public const string Android = "android";
    public const string Windows = "windows";
}
