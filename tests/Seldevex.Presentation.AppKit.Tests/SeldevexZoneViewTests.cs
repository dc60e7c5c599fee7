/*
 * Checks how a zone view attaches to its parent and follows the process-wide floating setting.
 * While floating, its edges keep their insets and its surface has a radius and stroke. In flat
 * mode, the insets and radius drop to zero, the stroke becomes null and the flat shadow takes
 * over. Changing the setting after attaching updates an attached zone in place until the zone is
 * disposed.
 */
using AppKit;
using Seldevex.Presentation.AppKit;

namespace Seldevex.Presentation.AppKit.Tests;

// One class: SeldevexStyle.FloatingZones is process-wide, so these tests must not run in parallel.
public class SeldevexZoneViewTests
{
    /// <summary>
    /// Finds the single constraint on the parent whose first item is the zone for the given edge;
    /// Assert.Single fails on none or several.
    /// </summary>
    private static NSLayoutConstraint Edge(NSView parent, NSView zone, NSLayoutAttribute attribute)
        => Assert.Single(parent.Constraints, c => c.FirstItem == zone && c.FirstAttribute == attribute);

    [Fact]
    public void AttachTo_AddsZoneAndPinsEdgesWithInsets_AndFlatModeCollapsesThem()
    {
        SeldevexStyle.FloatingZones = true;
        var parent = new NSView();
        var flatShadow = new NSShadow();
        var zone = new SeldevexZoneView { FlatShadow = flatShadow };

        // Bottom and trailing are stored negated because they inset from the far edges.
        zone.AttachTo(parent, top: 4, leading: 6, bottom: 8, trailing: 10);

        Assert.Same(parent, zone.Superview);
        // Exactly four edge constraints are added to the parent.
        Assert.Equal(4, parent.Constraints.Length);
        Assert.Equal(4, Edge(parent, zone, NSLayoutAttribute.Top).Constant);
        Assert.Equal(6, Edge(parent, zone, NSLayoutAttribute.Leading).Constant);
        Assert.Equal(-10, Edge(parent, zone, NSLayoutAttribute.Trailing).Constant);
        Assert.Equal(-8, Edge(parent, zone, NSLayoutAttribute.Bottom).Constant);
        Assert.Same(parent, Edge(parent, zone, NSLayoutAttribute.Top).SecondItem);
        // The content view fills the zone and carries the fill, radius and stroke while floating.
        var surface = Assert.IsType<SeldevexSurfaceView>(zone.ContentView);
        Assert.Same(zone, surface.Superview);
        // The surface is pinned to the zone by four constraints of its own.
        Assert.Equal(4, zone.Constraints.Length);
        Assert.Equal(8, surface.CornerRadius);
        Assert.Same(SeldevexStyle.ZoneStroke, surface.Stroke);
        Assert.NotNull(zone.Shadow);
        // While floating, the zone uses its own shadow rather than the flat one.
        Assert.NotSame(flatShadow, zone.Shadow);

        // Switching the setting after attaching reshapes the existing zone at once.
        SeldevexStyle.FloatingZones = false;

        Assert.All(parent.Constraints, c => Assert.Equal(0, c.Constant));
        Assert.Same(flatShadow, zone.Shadow);
        Assert.Equal(0, surface.CornerRadius);
        Assert.Null(surface.Stroke);

        SeldevexStyle.FloatingZones = true;

        Assert.Equal(-8, Edge(parent, zone, NSLayoutAttribute.Bottom).Constant);
        Assert.Equal(8, surface.CornerRadius);
    }

    [Fact]
    public void AttachTo_InFlatMode_UsesGivenTopAnchorAndStartsCollapsed()
    {
        SeldevexStyle.FloatingZones = false;
        try
        {
            var parent = new NSView();
            var toolbar = new NSView();
            parent.AddSubview(toolbar);
            var zone = new SeldevexZoneView();

            // The last argument replaces the parent's top as the anchor for the zone's top edge.
            zone.AttachTo(parent, 12, 12, 12, 12, toolbar.BottomAnchor);

            var top = Edge(parent, zone, NSLayoutAttribute.Top);
            Assert.Same(toolbar, top.SecondItem);
            Assert.Equal(NSLayoutAttribute.Bottom, top.SecondAttribute);
            // Flat mode at attach time gives zero constants from the start, although insets of 12
            // were passed.
            Assert.All(parent.Constraints, c => Assert.Equal(0, c.Constant));
            // No flat shadow set means no shadow at all.
            Assert.Null(zone.Shadow);
        }
        finally
        {
            SeldevexStyle.FloatingZones = true;
        }
    }

    [Fact]
    public void DisposedZone_NoLongerFollowsBackdrop()
    {
        SeldevexStyle.FloatingZones = true;
        var zone = new SeldevexZoneView();
        var surface = (SeldevexSurfaceView)zone.ContentView;

        zone.Dispose();
        SeldevexStyle.FloatingZones = false;

        // The surface keeps the floating radius of 8 after the setting turns flat.
        Assert.Equal(8, surface.CornerRadius);
        SeldevexStyle.FloatingZones = true;
    }
}
