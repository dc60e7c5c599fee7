/*
 * Tests task import and export in iCalendar and CSV. A sample task with notes, dates, a reminder,
 * priority, categories, recurrence and two steps is exported and imported back. A shared check
 * then compares the result field by field. Other tests cover CSV header matching, skipped rows and
 * files, alarms on date-only tasks, and null input to export.
 */
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Services;
using Xunit;

namespace Seldevex.Core.Tests;

public class TaskTransferServiceTests
{
    private readonly TaskTransferService _service = new();

    /// <summary>
    /// The steps are listed out of order, and the notes hold a newline, a semicolon and quotes. A
    /// round trip therefore has to sort steps by Order and escape text correctly.
    /// </summary>
    private static AccountTask SampleTask() => new()
    {
        Id = Guid.NewGuid(),
        TaskListId = Guid.NewGuid(),
        Title = "Pay rent, March",
        Notes = "Line one\nLine two; with \"quotes\"",
        DueDate = new DateTime(2026, 3, 31),
        StartDate = new DateTime(2026, 3, 1),
        ReminderAtUtc = new DateTime(2026, 3, 30, 8, 0, 0, DateTimeKind.Utc),
        Priority = TaskPriority.High,
        Categories = "Home;Money",
        Recurrence = "RRULE:FREQ=MONTHLY;BYMONTHDAY=31",
        CreatedAtUtc = new DateTime(2026, 2, 1, 0, 0, 0, DateTimeKind.Utc),
        Steps =
        [
            new AccountTaskStep { Id = Guid.NewGuid(), Title = "Second", Order = 1, IsCompleted = true },
            new AccountTaskStep { Id = Guid.NewGuid(), Title = "First", Order = 0 },
        ]
    };

    /// <summary>
    /// Checks only fields both formats carry. High priority must also come back as IsImportant, the
    /// stored RRULE prefix is dropped, and steps return sorted by Order with their completion
    /// flags.
    /// </summary>
    private static void AssertSameTask(AccountTask expected, AccountTask actual)
    {
        Assert.Equal(expected.Title, actual.Title);
        Assert.Equal(expected.DueDate, actual.DueDate);
        Assert.Equal(expected.StartDate, actual.StartDate);
        Assert.Equal(expected.ReminderAtUtc, actual.ReminderAtUtc);
        Assert.Equal(TaskPriority.High, actual.Priority);
        Assert.True(actual.IsImportant);
        Assert.Equal("Home;Money", actual.Categories);
        Assert.Equal("FREQ=MONTHLY;BYMONTHDAY=31", actual.Recurrence);
        Assert.Equal(["First", "Second"], actual.Steps.Select(step => step.Title));
        Assert.Equal([false, true], actual.Steps.Select(step => step.IsCompleted));
    }

    [Fact]
    public void Ics_export_then_import_gives_back_the_task_with_its_steps()
    {
        var task = SampleTask();
        // A repeating task without a start date comes back without one.
        task.StartDate = null;

        // The calendar name's comma and semicolon are written with backslash escapes, as iCalendar
        // TEXT requires. The task and each of its two steps become one VTODO each, three in all.
        var ics = _service.ExportIcs([task], "Home, sweet; home");
        var imported = Assert.Single(_service.ImportIcs(ics));

        Assert.Contains("X-WR-CALNAME:Home\\, sweet\\; home", ics);
        Assert.Equal(3, ics.Split("BEGIN:VTODO").Length - 1);
        AssertSameTask(task, imported);
        Assert.Equal(task.Notes, imported.Notes);
    }

    [Fact]
    public void Csv_export_then_import_gives_back_the_task_with_its_steps()
    {
        var task = SampleTask();

        // The map names the list column per TaskListId, and the title containing a comma is
        // written in double quotes.
        var csv = _service.ExportCsv([task], new Dictionary<Guid, string> { [task.TaskListId] = "Errands" });
        var imported = Assert.Single(_service.ImportCsv(csv));

        Assert.StartsWith("List,Title,Notes,Due date", csv);
        Assert.Contains("Errands,\"Pay rent, March\"", csv);
        AssertSameTask(task, imported);
        Assert.Equal(task.Notes, imported.Notes);
    }

    [Fact]
    public void Csv_import_matches_headers_by_name_and_skips_rows_without_title()
    {
        // Header names are matched after trimming and ignoring case, and the columns may come in
        // any order. The second row has no title and is dropped. In the first row, "yes" marks the
        // task completed with a completion time and "low" sets its priority.
        var csv = "completed, title ,Priority\r\nyes,Call Ann,low\r\nno,,high\r\n";

        var task = Assert.Single(_service.ImportCsv(csv));

        Assert.Equal("Call Ann", task.Title);
        Assert.True(task.IsCompleted);
        Assert.NotNull(task.CompletedAtUtc);
        Assert.Equal(TaskPriority.Low, task.Priority);
    }

    /// <summary>
    /// A header without a Title column, or empty input, gives an empty result rather than an error.
    /// </summary>
    [Theory]
    [InlineData("Name,Due\r\nx,2026-01-01\r\n")]
    [InlineData("")]
    public void Csv_without_a_title_column_imports_nothing(string csv)
        => Assert.Empty(_service.ImportCsv(csv));

    /// <summary>
    /// Plain text and a calendar without any VTODO both give no tasks. In the third case the due
    /// date has no time, so it is read as midnight. The alarm one hour before the end therefore
    /// lands at 23:00 on the day before.
    /// </summary>
    [Theory]
    [InlineData("not a calendar", null)]
    [InlineData("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nEND:VCALENDAR\r\n", null)]
    [InlineData("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VTODO\r\nUID:a\r\nSUMMARY:Call\r\nDUE;VALUE=DATE:20260331\r\n" +
        "BEGIN:VALARM\r\nACTION:DISPLAY\r\nTRIGGER;RELATED=END:-PT1H\r\nEND:VALARM\r\nEND:VTODO\r\nEND:VCALENDAR\r\n", "2026-03-30 23:00")]
    public void Ics_import_reads_date_only_alarms_and_skips_calendars_without_tasks(string ics, string? reminder)
        => Assert.Equal(reminder is null ? [] : [reminder], _service.ImportIcs(ics).Select(task => task.ReminderAtUtc?.ToString("yyyy-MM-dd HH:mm")));

    [Fact]
    public void Export_refuses_a_missing_task_list()
    {
        // A null task list is refused with ArgumentNullException in both formats.
        Assert.Throws<ArgumentNullException>(() => _service.ExportIcs(null!, "x"));
        Assert.Throws<ArgumentNullException>(() => _service.ExportCsv(null!, null));
    }
}
