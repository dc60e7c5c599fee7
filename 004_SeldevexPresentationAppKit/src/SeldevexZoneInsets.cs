using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace Seldevex.Presentation.AppKit;

/// <summary>
/// Tracks layout constraints whose constants collapse to zero while zones are not floating.
/// </summary>
public static class SeldevexZoneInsets
{
    private static readonly List<(WeakReference<NSLayoutConstraint> Constraint, double Floating)> _tracked = [];

    static SeldevexZoneInsets()
    {
        // Reapply every tracked constant whenever the backdrop changes.
        SeldevexStyle.BackdropChanged += (_, _) => Apply();
    }

    /// <returns>The same constraint, so it can be used inline.</returns>
    public static NSLayoutConstraint Track(NSLayoutConstraint constraint, double floatingConstant)
    {
        // The constant matches the current mode right away, without waiting for the next backdrop
        // change.
        constraint.Constant = SeldevexStyle.FloatingZones ? floatingConstant : 0;

        lock (_tracked)
        {
            _tracked.Add((new WeakReference<NSLayoutConstraint>(constraint), floatingConstant));
        }

        return constraint;
    }

    private static void Apply()
    {
        var floating = SeldevexStyle.FloatingZones;

        lock (_tracked)
        {
            // Drops entries whose constraint was collected or whose native object is released, so
            // the list does not grow without bound.
            _tracked.RemoveAll(entry => !entry.Constraint.TryGetTarget(out var target) || target.Handle == IntPtr.Zero);

            foreach (var (weak, value) in _tracked)
            {
                if (weak.TryGetTarget(out var constraint))
                {
                    // Flat mode sets every tracked gap to zero; floating mode restores the stored
                    // constant.
                    constraint.Constant = floating ? value : 0;
                }
            }
        }
    }
}
