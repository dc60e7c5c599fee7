/*
 * Lowercase relay device kind strings: mac, windows, android or desktop.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class RelayDeviceKinds
{
    public const string Mac = "mac";
    public const string Windows = "windows";
    public const string Android = "android";
    public const string Desktop = "desktop";
}
