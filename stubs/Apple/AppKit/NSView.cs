// Stand-in for AppKit's NSView and NSWindow: views keep their superview, subviews, the constraints
// activated on them and every property that is set on them. There is no screen, so nothing is
// drawn on its own: DrawRect runs only when called.
using CoreGraphics;
using Foundation;

namespace AppKit;

public class NSView : NSObject
{
    private readonly List<NSView> _subviews = [];
    private readonly List<NSLayoutConstraint> _constraints = [];

    public NSView()
    {
        TopAnchor = new NSLayoutYAxisAnchor(this, NSLayoutAttribute.Top);
        BottomAnchor = new NSLayoutYAxisAnchor(this, NSLayoutAttribute.Bottom);
        LeadingAnchor = new NSLayoutXAxisAnchor(this, NSLayoutAttribute.Leading);
        TrailingAnchor = new NSLayoutXAxisAnchor(this, NSLayoutAttribute.Trailing);
    }

    public NSView? Superview { get; private set; }

    public NSLayoutConstraint[] Constraints => [.. _constraints];

    public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;

    public bool WantsLayer { get; set; }

    public bool NeedsDisplay { get; set; }

    public NSShadow? Shadow { get; set; }

    public CGRect Bounds { get; set; }

    public NSLayoutYAxisAnchor TopAnchor { get; }

    public NSLayoutYAxisAnchor BottomAnchor { get; }

    public NSLayoutXAxisAnchor LeadingAnchor { get; }

    public NSLayoutXAxisAnchor TrailingAnchor { get; }

    public void AddSubview(NSView aView)
    {
        aView.Superview?._subviews.Remove(aView);
        _subviews.Add(aView);
        aView.Superview = this;
    }

    public virtual void DrawRect(CGRect dirtyRect)
    {
    }

    public virtual void ViewDidChangeEffectiveAppearance()
    {
    }

    internal void AddConstraint(NSLayoutConstraint constraint) => _constraints.Add(constraint);

    internal bool IsDescendantOf(NSView view)
    {
        for (var current = this; current is not null; current = current.Superview)
        {
            if (current == view)
            {
                return true;
            }
        }
        return false;
    }
}

public class NSWindow : NSObject
{
}
