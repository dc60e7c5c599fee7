using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Tasks;

public static class TaskFields
{
    private const string RulePrefix = "RRULE:";

    /// <summary>
    /// Gives the RRULE value without an "RRULE:" prefix, surrounding blanks or trailing ';', or
    /// null when nothing is left (no recurrence).
    /// </summary>
    public static string NormalizeRecurrence(string rule)
    {
        if (string.IsNullOrWhiteSpace(rule))
            return null;

        var value = rule.Trim();
        if (value.StartsWith(RulePrefix, StringComparison.OrdinalIgnoreCase))
            value = value[RulePrefix.Length..];

        value = value.Trim().Trim(';').Trim();
        return value.Length == 0 ? null : value;
    }

    private const char CategorySeparator = ';';

    /// <summary>
    /// Stores categories as one text: trimmed, blanks and repeats (ignoring case) dropped, joined
    /// with ';'. No categories gives null.
    /// </summary>
    public static string JoinCategories(IEnumerable<string> categories)
    {
        var cleaned = (categories ?? [])
            .Where(category => !string.IsNullOrWhiteSpace(category))
            .Select(category => category.Trim().Replace(CategorySeparator.ToString(), string.Empty, StringComparison.Ordinal).Trim())
            .Where(category => category.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        return cleaned.Count == 0 ? null : string.Join(CategorySeparator, cleaned);
    }

    /// <summary>
    /// The task's categories, in stored order.
    /// </summary>
    public static IReadOnlyList<string> GetCategories(AccountTask task)
        => SplitCategories(task?.Categories);

    /// <summary>
    /// True when both texts hold the same categories, whatever their order or case.
    /// </summary>
    public static bool CategoriesEqual(string left, string right)
    {
        var leftSet = new HashSet<string>(SplitCategories(left), StringComparer.OrdinalIgnoreCase);
        return leftSet.SetEquals(SplitCategories(right));
    }

    /// <summary>
    /// The priority a task shows: its own priority, or High for an important task without one.
    /// </summary>
    public static TaskPriority GetEffectivePriority(AccountTask task)
    {
        if (task is null)
            return TaskPriority.None;

        if (task.Priority != TaskPriority.None)
            return task.Priority;

        return task.IsImportant ? TaskPriority.High : TaskPriority.None;
    }

    /// <summary>
    /// Sets the priority and keeps the important flag in step with it (High is important).
    /// </summary>
    public static void SetPriority(AccountTask task, TaskPriority priority)
    {
        task.Priority = priority;
        task.IsImportant = priority == TaskPriority.High;
    }

    /// <summary>
    /// Copies the fields a CalDAV task carries beyond the basic ones: priority, reminder,
    /// categories, start date and recurrence.
    /// </summary>
    public static void CopyExtendedFields(AccountTask source, AccountTask target)
    {
        target.Priority = source.Priority;
        target.ReminderAtUtc = source.ReminderAtUtc;
        target.Categories = source.Categories;
        target.StartDate = source.StartDate;
        target.Recurrence = source.Recurrence;
    }

    private static IReadOnlyList<string> SplitCategories(string categories)
        => string.IsNullOrWhiteSpace(categories)
            ? []
            : categories.Split(CategorySeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList();
}
