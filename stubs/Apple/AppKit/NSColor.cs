// Stand-in for AppKit's NSColor, NSShadow and NSBezierPath. Colors hold their name and
// components; shadows and paths hold what is set on them. There is no graphics context here, so
// setting a color or filling/stroking a path draws nothing.
using CoreGraphics;
using Foundation;

namespace AppKit;

public class NSColor : NSObject
{
    private NSColor(string name, double red, double green, double blue, double alpha)
    {
        Name = name;
        Red = red;
        Green = green;
        Blue = blue;
        Alpha = alpha;
    }

    public string Name { get; }

    public double Red { get; }

    public double Green { get; }

    public double Blue { get; }

    public double Alpha { get; }

    public static NSColor Black { get; } = new("blackColor", 0, 0, 0, 1);

    public static NSColor ControlBackground { get; } = new("controlBackgroundColor", 1, 1, 1, 1);

    public static NSColor Separator { get; } = new("separatorColor", 0, 0, 0, 0.1);

    public NSColor ColorWithAlphaComponent(double alpha) => new(Name, Red, Green, Blue, alpha);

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
    private NSBezierPath(CGRect rect, double xRadius, double yRadius)
    {
        Bounds = rect;
        XRadius = xRadius;
        YRadius = yRadius;
    }

    public CGRect Bounds { get; }

    public double XRadius { get; }

    public double YRadius { get; }

    public static NSBezierPath FromRoundedRect(CGRect rect, double xRadius, double yRadius)
        => new(rect, xRadius, yRadius);

    public void Fill()
    {
    }

    public void Stroke()
    {
    }
}
