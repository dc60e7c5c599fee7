/*
 * Writes a refresh token to the keychain and reads it back for one app identity, and sets a
 * four-byte push token and prints it. Then it attaches a zone view to a bare parent view with
 * insets of 8 on every side. It prints the parent's constraint constants once with floating zones
 * on and once with them off.
 */
using System.Text;
using AppKit;
using Foundation;
using Seldevex.Platform.Apple.PushRelay;
using Seldevex.Platform.Apple.Security;
using Seldevex.Presentation.AppKit;

namespace Seldevex.Example;

/// <summary>
/// 005 and 004 on the Apple stand-in (stubs/Apple): keychain write and read, push token, and a
/// zone view attached to a parent, floating and flat.
/// </summary>
internal static class Part005
{
    public static async Task RunAsync()
    {
        var keychain = new AppleKeychainStore(new AppleApplicationIdentity("com.example.seldevex"));
        keychain.Write("accounts", "ada@example.org", Encoding.UTF8.GetBytes("refresh-token-1"));
        var stored = keychain.Read("accounts", "ada@example.org");
        // The null-forgiving operator assumes Read returns the bytes just written under the same
        // service name and account.
        Console.WriteLine($"005 keychain: {keychain.Service("accounts")} / ada@example.org = {Encoding.UTF8.GetString(stored!)}");

        var push = new ApplePushTokenProvider();
        push.SetToken(NSData.FromArray([0xDE, 0xAD, 0xBE, 0xEF]));
        Console.WriteLine($"005 push token: {push.CurrentToken}");

        var window = new NSView();
        var zone = new SeldevexZoneView();
        zone.AttachTo(window, top: 8, leading: 8, bottom: 8, trailing: 8);
        // Only the parent view's constraints are read, so the print shows what AttachTo added to
        // the parent.
        Console.WriteLine($"004 zone floating: insets {string.Join(", ", window.Constraints.Select(c => c.Constant))}");
        // The constraints are read again without attaching again, so the second print shows
        // whether existing constraints follow this static flag. It is set back to true right
        // after, so code that runs later sees it on.
        SeldevexStyle.FloatingZones = false;
        Console.WriteLine($"004 zone flat: insets {string.Join(", ", window.Constraints.Select(c => c.Constant))}");
        SeldevexStyle.FloatingZones = true;

        await Task.CompletedTask;
    }
}
