using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// Calendar item target payload.
/// </summary>
public record CalendarItemTarget(CalendarItem Item, CalendarEventTargetType TargetType);
