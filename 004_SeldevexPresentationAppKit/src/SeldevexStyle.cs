using System;
using System.Runtime.CompilerServices;
using AppKit;

namespace Seldevex.Presentation.AppKit;

/// <summary>
/// Shared zone colors and the current backdrop mode: floating zones or flat panes.
/// </summary>
public static class SeldevexStyle
{
    private static bool _floatingZones = true;

    public static NSColor ZoneFill => NSColor.ControlBackground;

    public static NSColor ZoneStroke => NSColor.Separator;

    /// <summary>
    /// Zones that restyle themselves when the backdrop changes; held weakly, so a zone that is
    /// collected drops out.
    /// </summary>
    public static ConditionalWeakTable<SeldevexZoneView, Action<SeldevexZoneView>> BackdropWatchers { get; } = new();

    public static event EventHandler? BackdropChanged;

    /// <summary>
    /// Changing the mode raises <see cref="BackdropChanged"/> and reapplies every watching zone.
    /// </summary>
    public static bool FloatingZones
    {
        get => _floatingZones;
        set
        {
            if (_floatingZones == value)
            {
                return;
            }

            _floatingZones = value;
            BackdropChanged?.Invoke(null, EventArgs.Empty);
            foreach (var (zone, apply) in BackdropWatchers)
            {
                apply(zone);
            }
        }
    }
}
