using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace Seldevex.Presentation.AppKit;

/// <summary>
/// Per property animation goes through animator proxies, the standard NSAnimatablePropertyContainer mechanism.
/// Animation timing is inherited from the surrounding NSAnimationContext group.
/// </summary>
public static class SeldevexWindowAnimator
{
    /// <summary>
    /// The Objective-C runtime library; every message send below goes through its objc_msgSend
    /// entry point.
    /// </summary>
    private const string ObjCLibrary = "/usr/lib/libobjc.dylib";

    private static readonly nint AnimatorSelector = Selector.GetHandle("animator");
    private static readonly nint SetAlphaValueSelector = Selector.GetHandle("setAlphaValue:");
    /// <summary>
    /// Frame changes pass true for display, so the window redraws while it resizes.
    /// </summary>
    private static readonly nint SetFrameDisplaySelector = Selector.GetHandle("setFrame:display:");

    /// <summary>
    /// Each overload binds objc_msgSend with a fixed signature, so arguments must match the
    /// selector's real parameter types exactly or the call reads garbage.
    /// </summary>
    [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
    private static extern nint SendIntPtr(nint receiver, nint selector);

    [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
    private static extern void SendDouble(nint receiver, nint selector, double value);

    /// <summary>
    /// The flag is marshalled as a single byte to match an Objective-C BOOL; a default four-byte
    /// bool would not match.
    /// </summary>
    [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
    private static extern void SendRectBool(
        nint receiver,
        nint selector,
        CGRect rect,
        [MarshalAs(UnmanagedType.I1)] bool flag);

    /// <summary>
    /// The window will animate its alpha, if it is queued inside an active animation group.
    /// </summary>
    /// <param name="window">Host window to apply the animation.</param>
    /// <param name="alpha">Final alpha value.</param>
    public static void SetAlphaValue(NSWindow window, double alpha)
        => SendDouble(Animator(window), SetAlphaValueSelector, alpha);

    /// <summary>
    /// The window will animate its frame, if it is queued inside an active animation group.
    /// </summary>
    /// <param name="window">Host window to apply the animation.</param>
    /// <param name="frame">Final frame value.</param>
    public static void SetFrame(NSWindow window, CGRect frame)
        => SendRectBool(Animator(window), SetFrameDisplaySelector, frame, true);

    /// <summary>
    /// Returns the window's animator proxy; sending setters to it animates them only inside an
    /// active animation group, otherwise they apply at once.
    /// </summary>
    private static nint Animator(NSWindow window)
        => SendIntPtr(window.Handle, AnimatorSelector);
}
