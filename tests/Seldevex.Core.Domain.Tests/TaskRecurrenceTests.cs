/*
 * Checks the supported recurrence-rule subset: parsing and canonical write-back, rejection of
 * parts outside the subset, readable descriptions, and the next due date each rule gives. The
 * next-date cases include rules ended by UNTIL or COUNT.
 */
using System.Globalization;
using Seldevex.Core.Domain.Models.Tasks;
using Xunit;

namespace Seldevex.Core.Domain.Tests;

public class TaskRecurrenceTests
{
    [Fact]
    public void Rule_parses_and_writes_back_in_canonical_order()
    {
        var rule = TaskRecurrenceRule.Parse("RRULE:FREQ=WEEKLY;BYDAY=FR,MO;INTERVAL=2");

        Assert.Equal(TaskRecurrenceFrequency.Weekly, rule.Frequency);
        Assert.Equal(2, rule.Interval);
        // Write-back puts the parts in a fixed order and sorts BYDAY Monday first, so FR,MO is
        // written as MO,FR.
        Assert.Equal("FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,FR", rule.ToRule());
        // The RRULE prefix and the keys are read ignoring case, surrounding whitespace and a
        // trailing semicolon are tolerated, and INTERVAL=0 is left out of the output.
        Assert.Equal("FREQ=DAILY", TaskRecurrenceRule.Parse(" rrule:freq=daily;interval=0; ").ToRule());
        // When both COUNT and UNTIL are given, only COUNT is written back, after BYMONTH and
        // BYMONTHDAY.
        Assert.Equal("FREQ=YEARLY;BYMONTH=2;BYMONTHDAY=29;COUNT=3", TaskRecurrenceRule.Parse("FREQ=YEARLY;BYMONTH=2;BYMONTHDAY=29;UNTIL=20300101;COUNT=3").ToRule());
    }

    /// <summary>
    /// The rejected inputs are null, an unsupported frequency, an ordinal BYDAY, BYDAY on a daily
    /// rule, BYMONTH on a monthly rule, a month past 12, an unknown part and a part with no value.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("FREQ=HOURLY")]
    [InlineData("FREQ=WEEKLY;BYDAY=1MO")]
    [InlineData("FREQ=DAILY;BYDAY=MO")]
    [InlineData("FREQ=MONTHLY;BYMONTH=3")]
    [InlineData("FREQ=YEARLY;BYMONTH=13")]
    [InlineData("FREQ=DAILY;X-NAME=1")]
    [InlineData("FREQ=DAILY;INTERVAL")]
    public void Rules_outside_the_supported_subset_are_rejected(string? rule)
        => Assert.Null(TaskRecurrenceRule.Parse(rule!));

    [Fact]
    public void Description_names_weekdays_days_and_intervals()
    {
        var weekdays = TaskRecurrenceRule.Preset("weekdays", new DateTime(2026, 3, 4));

        // The weekdays preset gives the five weekdays in a weekly rule, whatever start date it is
        // given here.
        Assert.Equal("FREQ=WEEKLY;BYDAY=MO,TU,WE,TH,FR", weekdays);
        Assert.True(TaskRecurrenceRule.Parse(weekdays).IsWeekdays);
        // Doubling the interval over the same five days means the rule no longer counts as
        // weekdays.
        Assert.False(TaskRecurrenceRule.Parse("FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,TU,WE,TH,FR").IsWeekdays);
        Assert.Equal(Translator.ToDoPage_RepeatEveryWeekday, TaskRecurrenceRule.Describe(weekdays));
        // Invariant culture gives abbreviated day names, listed Monday first whatever order the
        // rule uses.
        Assert.Equal(string.Format(Translator.ToDoPage_RepeatEveryWeekOn, "Mon, Wed"), TaskRecurrenceRule.Describe("FREQ=WEEKLY;BYDAY=WE,MO", CultureInfo.InvariantCulture));
        Assert.Equal(string.Format(Translator.ToDoPage_RepeatEveryNDays, 3), TaskRecurrenceRule.Describe("FREQ=DAILY;INTERVAL=3"));
        // A missing rule gives the plain Repeat text, and a rule that does not parse gives the
        // custom text.
        Assert.Equal(Translator.ToDoPage_Repeat, TaskRecurrenceRule.Describe(null!));
        Assert.Equal(Translator.ToDoPage_RepeatCustom, TaskRecurrenceRule.Describe("FREQ=HOURLY"));
    }

    /// <summary>
    /// Worked cases follow. A fortnightly Monday rule from a Wednesday lands twelve days later,
    /// skipping the nearer Monday. A time of day is dropped. Day 31 clamps to the end of a shorter
    /// month, and a leap day moves to the 28th the next year. UNTIL is inclusive, so on the UNTIL
    /// day itself, or with COUNT=1, there is no next date.
    /// </summary>
    [Theory]
    [InlineData("FREQ=WEEKLY;INTERVAL=2;BYDAY=MO", "2026-03-04", "2026-03-16")]
    [InlineData("FREQ=WEEKLY", "2026-03-04 18:30", "2026-03-11")]
    [InlineData("FREQ=MONTHLY;BYMONTHDAY=31", "2026-01-31", "2026-02-28")]
    [InlineData("FREQ=YEARLY", "2028-02-29", "2029-02-28")]
    [InlineData("FREQ=DAILY;UNTIL=20260305", "2026-03-04", "2026-03-05")]
    [InlineData("FREQ=DAILY;UNTIL=20260305", "2026-03-05", null)]
    [InlineData("FREQ=DAILY;COUNT=1", "2026-03-04", null)]
    public void Next_occurrence_follows_the_rule_and_its_end(string rule, string due, string? expected)
        => Assert.Equal(expected is null ? null : DateTime.Parse(expected, CultureInfo.InvariantCulture),
            TaskRecurrenceRule.Parse(rule).NextOccurrence(DateTime.Parse(due, CultureInfo.InvariantCulture)));

    /// <summary>
    /// The rule for the next occurrence has COUNT lowered by one, so 3 becomes 2.
    /// </summary>
    [Fact]
    public void A_counted_rule_counts_down_to_its_last_occurrence()
        => Assert.Equal(2, TaskRecurrenceRule.Parse("FREQ=DAILY;COUNT=3").ForNextOccurrence().Count);
}
