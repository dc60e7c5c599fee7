// Stand-in for AppKit's layout anchors and NSLayoutConstraint: a constraint holds its two items,
// their attributes and its constant; activating it adds it to the closest common ancestor of its
// items and, as in AppKit, fails when the items share no ancestor. No layout is solved.
using Foundation;

namespace AppKit;

/// <summary>
/// Only four of AppKit's layout attributes are defined here, with the raw values AppKit gives them.
/// </summary>
public enum NSLayoutAttribute
{
    Top = 3,
    Bottom = 4,
    Leading = 5,
    Trailing = 6,
}

public class NSLayoutAnchor<TAnchorType> : NSObject where TAnchorType : NSObject
{
    internal NSLayoutAnchor(NSView item, NSLayoutAttribute attribute)
    {
        Item = item;
        Attribute = attribute;
    }

    internal NSView Item { get; }

    internal NSLayoutAttribute Attribute { get; }

    public NSLayoutConstraint ConstraintEqualTo(NSLayoutAnchor<TAnchorType> anchor)
        => new(Item, Attribute, anchor.Item, anchor.Attribute);
}

public class NSLayoutXAxisAnchor : NSLayoutAnchor<NSLayoutXAxisAnchor>
{
    internal NSLayoutXAxisAnchor(NSView item, NSLayoutAttribute attribute)
        : base(item, attribute)
    {
    }
}

public class NSLayoutYAxisAnchor : NSLayoutAnchor<NSLayoutYAxisAnchor>
{
    internal NSLayoutYAxisAnchor(NSView item, NSLayoutAttribute attribute)
        : base(item, attribute)
    {
    }
}

public class NSLayoutConstraint : NSObject
{
    private NSView? _owner;

    internal NSLayoutConstraint(NSView firstItem, NSLayoutAttribute firstAttribute, NSView secondItem, NSLayoutAttribute secondAttribute)
    {
        FirstItem = firstItem;
        FirstAttribute = firstAttribute;
        SecondItem = secondItem;
        SecondAttribute = secondAttribute;
    }

    public NSView FirstItem { get; }

    public NSLayoutAttribute FirstAttribute { get; }

    public NSView SecondItem { get; }

    public NSLayoutAttribute SecondAttribute { get; }

    public double Constant { get; set; }

    public bool Active
    {
        get => _owner is not null;
        set
        {
            // Setting false returns without removing the constraint, unlike AppKit, where
            // deactivating it removes it from its view and Active reads false.
            if (!value || Active)
            {
                return;
            }
            for (var ancestor = FirstItem; ancestor is not null; ancestor = ancestor.Superview)
            {
                if (SecondItem.IsDescendantOf(ancestor))
                {
                    ancestor.AddConstraint(this);
                    _owner = ancestor;
                    return;
                }
            }
            throw new InvalidOperationException(
                "Unable to activate constraint: the items have no common ancestor.");
        }
    }

    public static void ActivateConstraints(NSLayoutConstraint[] constraints)
    {
        foreach (var constraint in constraints)
        {
            constraint.Active = true;
        }
    }
}
