namespace Seldevex.Core.Domain.Models.Tasks;

public sealed partial record TaskRecurrenceRule
{
    /// <summary>
    /// True for a weekly rule, every week, on exactly Monday to Friday.
    /// </summary>
    public bool IsWeekdays =>
        Frequency == TaskRecurrenceFrequency.Weekly
        && Interval == 1
        && WeekDays.Distinct().Count() == WorkWeek.Length
        && WorkWeek.All(WeekDays.Contains);
}
