using AppKit;
using CoreGraphics;

namespace Seldevex.Presentation.AppKit;

/// <summary>
/// Draws the zone fill with rounded corners and an optional stroke; hosts the zone's content.
/// </summary>
public class SeldevexSurfaceView : NSView
{
    public NSColor Fill { get; set; } = SeldevexStyle.ZoneFill;

    public double CornerRadius { get; set; }

    /// <summary>
    /// Border color; null draws no border.
    /// </summary>
    public NSColor? Stroke { get; set; }

    public override void DrawRect(CGRect dirtyRect)
    {
        var path = NSBezierPath.FromRoundedRect(Bounds, CornerRadius, CornerRadius);
        Fill.SetFill();
        path.Fill();
        if (Stroke is not null)
        {
            Stroke.SetStroke();
            path.Stroke();
        }
    }
}
