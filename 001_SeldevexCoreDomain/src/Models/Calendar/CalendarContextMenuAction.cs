/*
 * An enum for calendar context menu actions; it declares no values.
 */
namespace Seldevex.Core.Domain.Models.Calendar;

public enum CalendarContextMenuAction
{
}
