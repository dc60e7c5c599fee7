using AppKit;

namespace Seldevex.Presentation.AppKit;

public static class SeldevexLayout
{
    /// <summary>
    /// Adds <paramref name="view"/> to <paramref name="parent"/> and pins all four edges to the
    /// parent's.
    /// </summary>
    public static void Fill(NSView view, NSView parent)
    {
        view.TranslatesAutoresizingMaskIntoConstraints = false;
        parent.AddSubview(view);
        NSLayoutConstraint.ActivateConstraints(
        [
            view.TopAnchor.ConstraintEqualTo(parent.TopAnchor),
            view.LeadingAnchor.ConstraintEqualTo(parent.LeadingAnchor),
            view.TrailingAnchor.ConstraintEqualTo(parent.TrailingAnchor),
            view.BottomAnchor.ConstraintEqualTo(parent.BottomAnchor)
        ]);
    }
}
