using AppKit;
using CoreGraphics;
using Foundation;

namespace Seldevex.Presentation.AppKit;

/// <summary>
/// Zone with standard layer backed drawing;
/// draws surface either as a floating zone or a flat panel pane.
/// </summary>
[Register]
public class SeldevexZoneView : NSView
{
    private NSShadow _flatShadow;
    private readonly SeldevexSurfaceView _surface = new();
    private double _floatingRadius = 8;

    // The shadow is a separate property instead of hand drawn overlap: layer backed drawing normally
    // clips to the dirty rect, so a shadow drawn as part of the same layer would be cut off.
    private readonly NSShadow _shadow = new()
    {
        ShadowBlurRadius = 10,
        ShadowOffset = new CGSize(width: 0, height: -2),
        ShadowColor = NSColor.Black.ColorWithAlphaComponent(0.12f)
    };

    public SeldevexZoneView()
    {
        SeldevexLiveObjects.Track(this);

        TranslatesAutoresizingMaskIntoConstraints = false;
        WantsLayer = true;
        _surface.Fill = SeldevexStyle.ZoneFill;
        // The surface fills the zone, so hosted content and fill share the zone's bounds.
        SeldevexLayout.Fill(_surface, this);
        Apply();

        // Reapplies the style whenever the backdrop changes; Dispose removes this entry, so the
        // zone stops receiving updates once disposed.
        SeldevexStyle.BackdropWatchers.Add(this, static zone => zone.Apply());
    }

    /// <summary>
    /// Container for hosted content; the surface draws the zone fill.
    /// </summary>
    public NSView ContentView => _surface;

    public NSColor Fill
    {
        get => _surface.Fill;
        set => _surface.Fill = value;
    }

    /// <summary>
    /// Corner radius used while zones are floating.
    /// </summary>
    public double FloatingRadius
    {
        get => _floatingRadius;
        set
        {
            _floatingRadius = value;
            Apply();
        }
    }

    /// <summary>
    /// Shadow used in flat mode; null means no shadow.
    /// </summary>
    public NSShadow FlatShadow
    {
        get => _flatShadow;
        set
        {
            _flatShadow = value;
            Apply();
        }
    }

    /// <summary>
    /// Adds the zone to <paramref name="parent"/> and pins its edges with the given insets,
    /// which collapse to zero while zones are not floating.
    /// </summary>
    public void AttachTo(
        NSView parent,
        double top,
        double leading,
        double bottom,
        double trailing,
        NSLayoutYAxisAnchor? topAnchor = null)
    {
        // The zone must be in the parent before constraints to the parent's anchors can be
        // activated.
        parent.AddSubview(this);
        NSLayoutConstraint.ActivateConstraints(
        [
            SeldevexZoneInsets.Track(TopAnchor.ConstraintEqualTo(topAnchor ?? parent.TopAnchor), top),
            SeldevexZoneInsets.Track(LeadingAnchor.ConstraintEqualTo(parent.LeadingAnchor), leading),
            SeldevexZoneInsets.Track(TrailingAnchor.ConstraintEqualTo(parent.TrailingAnchor), -trailing),
            SeldevexZoneInsets.Track(BottomAnchor.ConstraintEqualTo(parent.BottomAnchor), -bottom)
        ]);
    }

    /// <summary>
    /// Picks shadow, radius and stroke from the current mode: floating gets the fixed shadow, the
    /// floating radius and the zone stroke; flat gets the flat shadow, square corners and no
    /// stroke.
    /// </summary>
    private void Apply()
    {
        var floating = SeldevexStyle.FloatingZones;

        // In flat mode a null flat shadow leaves the zone with no shadow.
        Shadow = floating ? _shadow : _flatShadow;
        _surface.CornerRadius = floating ? _floatingRadius : 0;
        _surface.Stroke = floating ? SeldevexStyle.ZoneStroke : null;
        // Radius and stroke feed the surface's own drawing, so it must redraw for them to take
        // effect.
        _surface.NeedsDisplay = true;
    }

    public override void ViewDidChangeEffectiveAppearance()
    {
        base.ViewDidChangeEffectiveAppearance();
        // Zone colors can resolve differently per appearance, so the surface redraws when light or
        // dark mode switches.
        _surface.NeedsDisplay = true;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            SeldevexStyle.BackdropWatchers.Remove(this);
        }

        base.Dispose(disposing);
    }
}
