/*
 * How often a task repeats: daily, weekly, monthly or yearly.
 */
namespace Seldevex.Core.Domain.Models.Tasks;

public enum TaskRecurrenceFrequency
{
    Daily,
    Weekly,
    Monthly,
    Yearly
}
