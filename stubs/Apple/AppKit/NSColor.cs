// Stand-in for AppKit's NSColor, NSShadow and NSBezierPath. Colors hold their name and
// components; shadows hold what is set on them. There is no graphics context here, so
// setting a color or filling/stroking a path draws nothing.
using CoreGraphics;
using Foundation;

namespace AppKit;

public class NSColor : NSObject
{
    private NSColor(string name, double red, double green, double blue, double alpha)
    {
        _name = name;
        _red = red;
        _green = green;
        _blue = blue;
    }

    private readonly string _name;

    private readonly double _red;

    private readonly double _green;

    private readonly double _blue;

    public static NSColor Black { get; } = new("blackColor", 0, 0, 0, 1);

    public static NSColor ControlBackground { get; } = new("controlBackgroundColor", 1, 1, 1, 1);

    public static NSColor Separator { get; } = new("separatorColor", 0, 0, 0, 0.1);

    public NSColor ColorWithAlphaComponent(double alpha) => new(_name, _red, _green, _blue, alpha);

    public void SetFill()
    {
    }

    public void SetStroke()
    {
    }
}

public class NSShadow : NSObject
{
    public double ShadowBlurRadius { get; set; }

    public CGSize ShadowOffset { get; set; }

    public NSColor? ShadowColor { get; set; }
}

public class NSBezierPath : NSObject
{
    private NSBezierPath()
    {
    }

    public static NSBezierPath FromRoundedRect(CGRect rect, double xRadius, double yRadius)
        => new();

    public void Fill()
    {
    }

    public void Stroke()
    {
    }
}
