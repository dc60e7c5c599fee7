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
}
