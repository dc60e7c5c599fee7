/*
 * Has one member, Single, which is also its default value.
 */
namespace Seldevex.Core.Domain.Enums;

public enum CalendarEventTargetType
{
    Single,
}
