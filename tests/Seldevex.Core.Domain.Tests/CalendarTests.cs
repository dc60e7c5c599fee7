/*
 * Checks the calendar layout and text helpers. The tests cover placing overlapping events in a day
 * column under each display mode, rail spaces that map dates to scroll units for week, work-week
 * and month views, range titles, overflow stacking, drag selection, reminder text, and splitting
 * reminders between server and device. MondayWeek gives the rail tests a Monday-first week with a
 * five-day work week. The date-context stubs fix the culture, a UTC zone and today, so the
 * formatting results do not depend on the machine.
 */
using System.Globalization;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Calendar;
using Xunit;

namespace Seldevex.Core.Domain.Tests;

public class CalendarTests
{
    /// <summary>
    /// The work week starts on Monday and spans five days, which makes Saturday and Sunday the
    /// skipped days in the work-week rail.
    /// </summary>
    private static readonly CalendarSettings MondayWeek = new() { FirstDayOfWeek = DayOfWeek.Monday, WorkWeekStart = DayOfWeek.Monday, WorkWeekDayCount = 5 };

    /// <summary>
    /// Invariant culture and a fixed today keep the expected English month names stable.
    /// </summary>
    private sealed class InvariantDateContext : IDateContextProvider
    {
        public CultureInfo Culture => CultureInfo.InvariantCulture;
        public TimeZoneInfo TimeZone => TimeZoneInfo.Utc;
        public DateOnly GetToday() => new(2026, 3, 4);
    }

    /// <summary>
    /// Every interval gets an empty Guid, so placements differ only by index, start and end.
    /// </summary>
    private static CalendarOverlapInterval Interval(int index, double start, double end) => new(index, Guid.Empty, start, end);

    [Fact]
    public void Overlapped_events_cascade_by_a_shared_offset_inside_the_day_inset()
    {
        // In Overlapped mode each nested event moves right by 24 and loses 24 of width, so all
        // three keep the same right edge: 2+186, 26+162 and 50+138 each equal 188.
        var placements = CalendarEventPlacementCalculator.Calculate(
            [Interval(0, 540, 660), Interval(1, 550, 600), Interval(2, 560, 590)], 200, 60, CalendarEventDisplayMode.Overlapped);

        Assert.Equal(new CalendarOverlapPlacement[] { new(0, 2, 186), new(1, 26, 162), new(2, 50, 138) }, placements);
    }

    /// <summary>
    /// The second event lies inside the first. Squeezed gives two lanes of 86 at 2 and 102.
    /// LimitedOverlap lets the first keep 120.9 while the second starts at 95, so they overlap.
    /// ProtectTitles gives both the full 184 at left 2.
    /// </summary>
    [Theory]
    [InlineData(CalendarEventDisplayMode.Squeezed, 2, 86, 102, 86)]
    [InlineData(CalendarEventDisplayMode.LimitedOverlap, 2, 120.9, 95, 93)]
    [InlineData(CalendarEventDisplayMode.ProtectTitles, 2, 184, 2, 184)]
    public void Lane_modes_split_or_share_the_width(CalendarEventDisplayMode mode, double left0, double width0, double left1, double width1)
    {
        var placements = CalendarEventPlacementCalculator.Calculate([Interval(0, 540, 660), Interval(1, 600, 630)], 200, 60, mode);

        Assert.Equal(2, placements.Count);
        // Positions are compared to six decimal places because lane widths can be fractional.
        Assert.Equal(left0, placements[0].Left, 6);
        Assert.Equal(width0, placements[0].Width, 6);
        Assert.Equal(left1, placements[1].Left, 6);
        Assert.Equal(width1, placements[1].Width, 6);
    }

    [Fact]
    public void Invalid_intervals_and_widths_give_no_or_empty_placements()
    {
        // A reversed interval and a NaN start are dropped completely rather than placed with a
        // size of zero.
        Assert.Empty(CalendarEventPlacementCalculator.Calculate([Interval(0, 600, 540), Interval(1, double.NaN, 600)], 200, 60, CalendarEventDisplayMode.Squeezed));
        // An infinite column width still gives one placement per interval, but every one has zero
        // width.
        Assert.All(OverlappedCalendarLayout.Calculate([Interval(0, 540, 600), Interval(1, 550, 610)], double.PositiveInfinity), placement => Assert.Equal(0, placement.Width));
        // Intervals that only touch at 600 do not overlap, so each gets the full width of 100 from
        // left 0.
        Assert.Equal(new CalendarOverlapPlacement[] { new(0, 0, 100), new(1, 0, 100) }, OverlappedCalendarLayout.Calculate([Interval(0, 540, 600), Interval(1, 600, 660)], 100));
    }

    [Fact]
    public void Week_rail_snaps_to_the_first_day_of_the_week_and_moves_by_weeks()
    {
        var space = CalendarRailSpace.Create(CalendarDisplayType.Week, MondayWeek);
        var wednesday = new DateOnly(2026, 3, 4);

        // A Wednesday snaps back to the Monday two days earlier, because the week starts on
        // Monday.
        var monday = space.SnapAtOrBefore(space.GetUnitIndex(wednesday));

        Assert.Equal(new DateOnly(2026, 3, 2), space.GetUnitStartDate(monday));
        // Moving one period forward advances by seven days.
        Assert.Equal(new DateOnly(2026, 3, 9), space.GetUnitStartDate(space.MovePeriod(monday, 1)));
        // The visible range runs Monday to Sunday, with the passed date as primary date.
        Assert.Equal(new VisibleDateRange(CalendarDisplayType.Week, new(2026, 3, 2), new(2026, 3, 8), wednesday), space.ToVisibleRange(monday, wednesday));
        // A primary date outside the week falls back to the week's first day.
        Assert.Equal(new DateOnly(2026, 3, 2), space.ToVisibleRange(monday, new DateOnly(2026, 4, 1)).PrimaryDate);
        Assert.Throws<ArgumentNullException>(() => CalendarRailSpace.Create(CalendarDisplayType.Week, null!));
    }

    [Fact]
    public void Work_week_rail_skips_weekends_and_maps_them_to_the_preceding_work_day()
    {
        // Only five units are visible, and both Saturday and Sunday resolve to the preceding
        // Friday.
        var space = CalendarRailSpace.Create(CalendarDisplayType.WorkWeek, MondayWeek);

        Assert.Equal(5, space.VisibleUnitCount);
        Assert.Equal(new DateOnly(2026, 3, 6), space.GetUnitStartDate(space.GetUnitIndex(new DateOnly(2026, 3, 7))));
        Assert.Equal(new DateOnly(2026, 3, 6), space.GetUnitStartDate(space.GetUnitIndex(new DateOnly(2026, 3, 8))));
        // The viewport for the period holding Wednesday lists Monday through Friday of that week.
        var dates = space.GetViewportDates(space.GetPeriodStartUnit(new DateOnly(2026, 3, 4)));
        Assert.Equal(Enumerable.Range(2, 5).Select(day => new DateOnly(2026, 3, day)), dates);
    }

    [Fact]
    public void Month_rail_scrolls_week_rows_and_resolves_a_six_week_grid_titled_by_its_month()
    {
        // Month units are week rows on a vertical axis, and snapping a mid-month date goes back to
        // the grid's first row, which is the Monday on or before the 1st.
        var space = CalendarRailSpace.Create(CalendarDisplayType.Month, MondayWeek);

        var row = space.SnapAtOrBefore(space.GetUnitIndex(new DateOnly(2026, 3, 15)));
        var range = space.ToVisibleRange(row, new DateOnly(2026, 3, 15));

        Assert.Equal(CalendarRailAxis.Vertical, space.Axis);
        Assert.Equal(new DateOnly(2026, 2, 23), space.GetUnitStartDate(row));
        Assert.Equal(new DateOnly(2026, 3, 1), space.GetAnchorDate(row));
        // The grid spans six full weeks, 42 days from that Monday; the primary date is the month's
        // 1st rather than the passed date.
        Assert.Equal((new DateOnly(2026, 2, 23), new DateOnly(2026, 4, 5), new DateOnly(2026, 3, 1), 42), (range.StartDate, range.EndDate, range.PrimaryDate, range.DayCount));
        // The invariant title is the year followed by the month name of the anchor month.
        Assert.Equal("2026 March", new CalendarRangeTextFormatter().Format(range, new InvariantDateContext()));
    }

    /// <summary>
    /// Day numbers count from the 1st of March, so a start of -5 lands on 23 February. A week
    /// inside one month names the month once with two-digit days. A crossing range names both
    /// months. A Day range shows only its start day even when its end differs.
    /// </summary>
    [Theory]
    [InlineData(CalendarDisplayType.Week, 2, 8, "March 02 - 08")]
    [InlineData(CalendarDisplayType.Week, -5, 1, "February 23 - March 01")]
    [InlineData(CalendarDisplayType.Day, 4, 6, "March 04")]
    public void Range_text_names_one_month_once_and_crossing_ranges_in_full(CalendarDisplayType type, int startDay, int endDay, string expected)
    {
        var march = new DateOnly(2026, 3, 1);
        var range = new VisibleDateRange(type, march.AddDays(startDay - 1), march.AddDays(endDay - 1), march.AddDays(startDay - 1));

        Assert.Equal(expected, new CalendarRangeTextFormatter().Format(range, new InvariantDateContext()));
    }

    private sealed class CultureDateContext(string name) : IDateContextProvider
    {
        public CultureInfo Culture => CultureInfo.GetCultureInfo(name);
        public TimeZoneInfo TimeZone => TimeZoneInfo.Utc;
        public DateOnly GetToday() => new(2026, 3, 4);
    }

    /// <summary>
    /// The mark each culture attaches to a bare day number, the German period or the Japanese day
    /// sign, is kept on the end day as well.
    /// </summary>
    [Theory]
    [InlineData("de-DE", "3. - 9. März")]
    [InlineData("ja-JP", "3月3日 - 9日")]
    public void Range_text_keeps_what_the_culture_puts_beside_the_bare_day(string culture, string expected)
    {
        var range = new VisibleDateRange(CalendarDisplayType.Week, new DateOnly(2026, 3, 3), new DateOnly(2026, 3, 9), new DateOnly(2026, 3, 3));
        Assert.Equal(expected, new CalendarRangeTextFormatter().Format(range, new CultureDateContext(culture)));
    }

    [Fact]
    public void Overflow_keeps_room_for_the_more_button_only_when_something_is_hidden()
    {
        // Three items of 20 leave just one visible, because room must remain for the more button.
        // Two items both fit since nothing is hidden, and an empty list fits zero.
        Assert.Equal(1, CalendarItemOverflow.FitStack([20, 20, 20], 50, 4, 20));
        Assert.Equal(2, CalendarItemOverflow.FitStack([20, 20], 50, 4, 20));
        Assert.Equal(0, CalendarItemOverflow.FitStack([], 50, 4, 20));
        Assert.Throws<ArgumentNullException>(() => CalendarItemOverflow.FitStack(null!, 50, 4, 20));
        // A count of one uses the singular format and larger counts use the plural, both with the
        // current culture.
        Assert.Equal(string.Format(CultureInfo.CurrentCulture, Translator.Calendar_MoreEvents_Singular, 1), CalendarItemOverflow.FormatMoreText(1));
        Assert.Equal(string.Format(CultureInfo.CurrentCulture, Translator.Calendar_MoreEvents_Plural, 3), CalendarItemOverflow.FormatMoreText(3));
    }

    [Fact]
    public void Selection_spans_dragged_cells_in_either_direction_and_clips_to_a_day()
    {
        // Dragging upward from 10:00 to 9:00 with 30-minute cells gives 9:00 to 10:30, because the
        // end cell is included and the order is normalised.
        var range = CalendarSelectionRange.FromCells(new DateTime(2026, 3, 4, 10, 0, 0), new DateTime(2026, 3, 4, 9, 0, 0), TimeSpan.FromMinutes(30));
        Assert.Equal(new CalendarSelectionRange(new DateTime(2026, 3, 4, 9, 0, 0), new DateTime(2026, 3, 4, 10, 30, 0)), range);

        var lateEvening = new CalendarSelectionRange(new DateTime(2026, 3, 4, 22, 0, 0), new DateTime(2026, 3, 5));
        // A range ending exactly at the next midnight stays whole on its own day and does not
        // touch the next day.
        Assert.Equal(lateEvening, lateEvening.IntersectDay(new DateOnly(2026, 3, 4)));
        Assert.Null(lateEvening.IntersectDay(new DateOnly(2026, 3, 5)));
        // A zero cell length is rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => CalendarSelectionRange.FromCells(DateTime.Today, DateTime.Today, TimeSpan.Zero));
    }

    [Fact]
    public void Reminder_text_uses_the_largest_whole_unit_and_marks_after_start_and_email()
    {
        // 5400 seconds is shown as 90 minutes rather than 1.5 hours, because only whole units are
        // used.
        Assert.Equal(string.Format(Translator.CalendarReminder_MinutesOption, 90L), CalendarReminderFormatter.Format(5400));
        // 604800 seconds decomposes to one week and 172800 to two days.
        Assert.Equal((1L, CalendarReminderUnit.Weeks), CalendarReminderFormatter.Decompose(604800));
        Assert.Equal((2L, CalendarReminderUnit.Days), CalendarReminderFormatter.Decompose(172800));
        // Negative offsets mean after the start, so -3600 reads as one hour after start; -59 is
        // under a minute and reads as at start.
        Assert.Equal(string.Format(Translator.CalendarReminder_AfterStartFormat, string.Format(Translator.CalendarReminder_HourOption, 1L)), CalendarReminderFormatter.Format(-3600));
        Assert.Equal(Translator.CalendarReminder_AtStart, CalendarReminderFormatter.Format(-59));
        // Email reminders wrap the duration text in the email format.
        Assert.Equal(string.Format(Translator.CalendarReminder_EmailFormat, string.Format(Translator.CalendarReminder_HoursOption, 2L)), CalendarReminderFormatter.Format(7200, CalendarItemReminderType.Email));
    }

    /// <summary>
    /// Reminders default to popups and each gets a fresh id, so the tests can check which instance
    /// ended up where.
    /// </summary>
    private static Reminder R(long seconds, CalendarItemReminderType type = CalendarItemReminderType.Popup) => new() { Id = Guid.NewGuid(), DurationInSeconds = seconds, ReminderType = type };

    [Fact]
    public void Reminders_the_server_cannot_hold_or_beyond_its_limit_stay_on_the_device()
    {
        // The server takes one reminder with offsets up to 1440 minutes, so the 172800-second
        // reminder, 2880 minutes, is beyond the limit.
        var capabilities = new CalendarCapabilities { SupportsReminders = true, MaxReminders = 1, MaxReminderOffsetMinutes = 1440 };
        Reminder fifteen = R(900), ten = R(600), email = R(300, CalendarItemReminderType.Email), after = R(-300), twoDays = R(172800);

        // Email, after-start and over-limit reminders stay on the device. Of the two popups, ten
        // takes the single server slot, fifteen overflows to the device, the null entry is skipped
        // and the device list keeps input order.
        var split = ReminderSyncPlan.Split([fifteen, ten, null!, email, after, twoDays], capabilities);

        Assert.Equal([ten], split.Server);
        Assert.Equal([fifteen, email, after, twoDays], split.Device);
        // Without MaxReminders there is no count limit, and default capabilities without reminder
        // support send nothing to the server.
        Assert.Equal(2, ReminderSyncPlan.Split([fifteen, ten], new CalendarCapabilities { SupportsReminders = true }).Server.Count);
        Assert.Empty(ReminderSyncPlan.Split([fifteen], new CalendarCapabilities()).Server);
        Assert.Throws<ArgumentNullException>(() => ReminderSyncPlan.Split([], null!));
    }

    [Fact]
    public void Reconcile_keeps_device_only_reminders_and_reports_only_real_changes()
    {
        var capabilities = new CalendarCapabilities { SupportsReminders = true, MaxReminders = 1 };
        var itemId = Guid.NewGuid();
        Reminder fifteen = R(900), ten = R(600);

        // The server already holds exactly what the split would send, the 600-second reminder, so
        // no change is reported.
        Assert.Null(ReminderSyncPlan.Reconcile([fifteen, ten], [R(600)], capabilities, itemId));

        // The server's 1200 replaces ten, and device-only fifteen is kept with its id, giving 1200
        // then 900, all stamped with the item id.
        var changed = ReminderSyncPlan.Reconcile([fifteen, ten], [R(1200)], capabilities, itemId);
        Assert.NotNull(changed);
        Assert.Equal([1200L, 900L], changed.Select(reminder => reminder.DurationInSeconds));
        Assert.Equal(fifteen.Id, changed[1].Id);
        Assert.All(changed, reminder => Assert.Equal(itemId, reminder.CalendarItemId));
    }
}
