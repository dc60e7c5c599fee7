namespace Seldevex.Core.Domain.Presentation;

/// <summary>
///     Names why a calendar drag cannot target the hovered surface or why a drop must be refused. This is shared
///     contract data, not control-specific drawing policy.
/// </summary>
public enum CalendarDragRefusal
{
    /// <summary>
    /// None is zero, meaning the drag or drop is not refused.
    /// </summary>
    None,
    NotAllowed,
    ReadOnlyCalendar,
    Busy
}
