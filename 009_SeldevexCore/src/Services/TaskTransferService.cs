/*
 * Converts account tasks to and from one combined iCalendar document and a CSV sheet. ICS export
 * builds each task and each of its steps as a separate VTODO through TaskIcsBuilder, then splices
 * only the VTODO bodies into one VCALENDAR. Each step carries its task's uid as parent, and import
 * uses that link to rebuild step lists. CSV export writes a fixed header and one row per task,
 * with the steps packed into one cell as prefixed lines. CSV import finds columns by header name,
 * so column order and extra columns do not matter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Tasks;
using Seldevex.Core.Synchronizers.CalDav;

namespace Seldevex.Core.Services;

/// <summary>
/// Converts tasks to and from the iCalendar (VTODO) and CSV interchange formats.
/// </summary>
public sealed class TaskTransferService : ITaskTransferService
{
	/// <summary>
	/// Import matches the trimmed forms "[x]" and "[ ]", so step lines whose trailing space was
	/// lost still parse.
	/// </summary>
	private const string StepDonePrefix = "[x] ";
	private const string StepOpenPrefix = "[ ] ";

	/// <summary>
	/// Header row for export; import looks cells up by these same names, ignoring case.
	/// </summary>
	private static readonly string[] CsvColumns =
	[
		"List",
		"Title",
		"Notes",
		"Due date",
		"Reminder",
		"Completed",
		"Completed at",
		"Priority",
		"Categories",
		"Start date",
		"Repeat",
		"Steps",
	];

	public string ExportIcs(IReadOnlyList<AccountTask> tasks, string calendarName)
	{
		ArgumentNullException.ThrowIfNull(tasks);

		// Passed to every BuildTodo call, so all entries in one export share a single timestamp.
		var now = DateTime.UtcNow;
		var calendar = new StringBuilder()
			.Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\n")
			.Append("PRODID:").Append("-//Seldevex Mail//Calendar//EN").Append("\r\n")
			.Append("CALSCALE:GREGORIAN\r\n");

		if (!string.IsNullOrWhiteSpace(calendarName))
		{
			calendar
				.Append(TaskIcsBuilder.FoldLine("X-WR-CALNAME:" + TaskIcsBuilder.EscapeText(calendarName)))
				.Append("\r\n");
		}

		foreach (var task in tasks)
		{
			// The "N" format gives 32 hex digits without hyphens; the same string becomes each
			// step's ParentUid, which links steps to this task.
			var taskUid = task.Id.ToString("N");

			AppendTodo(calendar, TaskIcsBuilder.BuildTodo(new CalDavTodoContent
			{
				Uid = taskUid,
				Title = task.Title ?? string.Empty,
				Notes = task.Notes,
				DueDate = task.DueDate?.Date,
				IsCompleted = task.IsCompleted,
				CompletedAtUtc = task.CompletedAtUtc,
				Priority = TaskFields.GetEffectivePriority(task),
				ReminderUtc = task.ReminderAtUtc,
				Categories = TaskFields.GetCategories(task),
				StartDate = task.StartDate?.Date,
				RecurrenceRule = TaskFields.NormalizeRecurrence(task.Recurrence),
				CreatedAtUtc = task.CreatedAtUtc,
			}, now));

			// Steps follow their task as separate VTODOs in Order sequence; null Steps counts as
			// none.
			foreach (var step in (task.Steps ?? []).OrderBy(static step => step.Order))
			{
				AppendTodo(calendar, TaskIcsBuilder.BuildTodo(new CalDavTodoContent
				{
					Uid = step.Id.ToString("N"),
					Title = step.Title ?? string.Empty,
					IsCompleted = step.IsCompleted,
					CreatedAtUtc = step.CreatedAtUtc,
					ParentUid = taskUid,
					IsStep = true,
				}, now));
			}
		}

		return calendar.Append("END:VCALENDAR\r\n").ToString();
	}

	// Each builder emits a complete VCALENDAR; only the VTODO body nests into
	// the combined calendar.
	private static void AppendTodo(StringBuilder output, string calendar)
	{
		var start = calendar.IndexOf("BEGIN:VTODO", StringComparison.Ordinal);
		var end = calendar.LastIndexOf("END:VTODO", StringComparison.Ordinal);
		if (start < 0 || end < start)
			return;

		output.Append(calendar, start, end - start).Append("END:VTODO\r\n");
	}

	public IReadOnlyList<AccountTask> ImportIcs(string content)
	{
		var todos = TaskIcsBuilder.ParseTodos(content);

		var top = todos
			.Where(todo => string.IsNullOrWhiteSpace(todo.ParentUid) ||
				!todos.Any(other => other.Uid == todo.ParentUid))
			.ToList();

		var tasks = new List<AccountTask>(top.Count);
		foreach (var todo in top)
		{
			var task = new AccountTask
			{
				Title = string.IsNullOrWhiteSpace(todo.Summary) ? string.Empty : todo.Summary.Trim(),
				Notes = todo.Description ?? string.Empty,
				DueDate = todo.DueDate,
				IsCompleted = todo.IsCompleted,
				CompletedAtUtc = todo.IsCompleted ? todo.CompletedUtc ?? DateTime.UtcNow : null,
				ReminderAtUtc = todo.ReminderUtc,
				Categories = TaskFields.JoinCategories(todo.Categories),
				StartDate = todo.StartDate,
				Recurrence = todo.RecurrenceRule,
			};
			TaskFields.SetPriority(task, todo.PriorityLevel);

			// Children are sorted by SortOrder, with missing values last, and renumbered from 0.
			// OrderBy is stable, so ties keep file order.
			var order = 0;
			task.Steps = todos
				.Where(child => string.Equals(child.ParentUid, todo.Uid, StringComparison.Ordinal))
				.OrderBy(child => child.SortOrder ?? long.MaxValue)
				.Select(child => new AccountTaskStep
				{
					Title = child.Summary ?? string.Empty,
					IsCompleted = child.IsCompleted,
					Order = order++,
				})
				.ToList();

			tasks.Add(task);
		}

		return tasks;
	}

	public string ExportCsv(
		IReadOnlyList<AccountTask> tasks,
		IReadOnlyDictionary<Guid, string>? listNames)
	{
		ArgumentNullException.ThrowIfNull(tasks);

		var output = new StringBuilder();
		AppendRow(output, CsvColumns);

		foreach (var task in tasks)
		{
			// A null dictionary or an unknown list id gives an empty list name.
			var listName = listNames != null && listNames.TryGetValue(task.TaskListId, out var name) ? name : string.Empty;

			AppendRow(output,
			[
				listName,
				task.Title ?? string.Empty,
				task.Notes ?? string.Empty,
				task.DueDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
				task.ReminderAtUtc is { } reminderUtc
					? DateTime.SpecifyKind(reminderUtc, DateTimeKind.Utc).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)
					: string.Empty,
				task.IsCompleted ? "Yes" : "No",
				task.CompletedAtUtc is { } completedUtc
					? DateTime.SpecifyKind(completedUtc, DateTimeKind.Utc).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)
					: string.Empty,
				TaskFields.GetEffectivePriority(task) is var priority && priority != TaskPriority.None
					? priority.ToString()
					: string.Empty,
				string.Join("; ", TaskFields.GetCategories(task)),
				task.StartDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
				TaskFields.NormalizeRecurrence(task.Recurrence) ?? string.Empty,
				string.Join("\n", (task.Steps ?? [])
					.OrderBy(static step => step.Order)
					.Select(step => (step.IsCompleted ? StepDonePrefix : StepOpenPrefix) + step.Title)),
			]);
		}

		return output.ToString();
	}

	public IReadOnlyList<AccountTask> ImportCsv(string content)
	{
		var rows = ParseCsv(content ?? string.Empty);
		if (rows.Count == 0)
			return [];

		var header = rows[0].Select(name => name.Trim()).ToList();
		int Column(string name) => header.FindIndex(column => string.Equals(column, name, StringComparison.OrdinalIgnoreCase));
		string Cell(IReadOnlyList<string> row, string name)
		{
			var index = Column(name);
			// Missing columns and rows shorter than the header both yield an empty string.
			return index < 0 || index >= row.Count ? string.Empty : row[index].Trim();
		}

		// Without a Title column, no row can form a task, so the import yields nothing.
		if (Column("Title") < 0)
			return [];

		var tasks = new List<AccountTask>();
		foreach (var row in rows.Skip(1))
		{
			var title = Cell(row, "Title");
			// Skips untitled rows, including blank lines, which ParseCsv returns as a single empty
			// field.
			if (string.IsNullOrEmpty(title))
				continue;

			// Accepts yes, true, 1 or x in any case; anything else counts as not completed.
			var completed = Cell(row, "Completed").ToUpperInvariant() is "YES" or "TRUE" or "1" or "X";
			var task = new AccountTask
			{
				Title = title,
				Notes = Cell(row, "Notes"),
				DueDate = ParseDate(Cell(row, "Due date")),
				ReminderAtUtc = ParseInstant(Cell(row, "Reminder")),
				IsCompleted = completed,
				CompletedAtUtc = completed
					? ParseInstant(Cell(row, "Completed at")) ?? DateTime.UtcNow
					: null,
				Categories = TaskFields.JoinCategories(Cell(row, "Categories")
					.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)),
				StartDate = ParseDate(Cell(row, "Start date")),
				Recurrence = TaskFields.NormalizeRecurrence(Cell(row, "Repeat")),
			};

			// Empty or unrecognised text gives None.
			TaskFields.SetPriority(task,
				Enum.TryParse<TaskPriority>(Cell(row, "Priority"), ignoreCase: true, out var priority)
					? priority
					: TaskPriority.None);

			var order = 0;
			// Lines starting with "[x]" in any case are done steps, a leading "[ ]" is stripped,
			// and any other line is taken whole as an open step. Order is assigned before empty
			// titles are filtered out, so "[x] Buy", "[ ]" and "Call" give Buy order 0 and Call
			// order 2.
			task.Steps = Cell(row, "Steps")
				.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
				.Select(line =>
					line.StartsWith(StepDonePrefix.Trim(), StringComparison.OrdinalIgnoreCase)
						? new AccountTaskStep
						{
							Title = line[StepDonePrefix.Trim().Length..].Trim(),
							IsCompleted = true,
							Order = order++,
						}
						: new AccountTaskStep
						{
							Title = line.StartsWith(StepOpenPrefix.Trim(), StringComparison.Ordinal)
								? line[StepOpenPrefix.Trim().Length..].Trim()
								: line,
							Order = order++,
						})
				.Where(step => step.Title.Length > 0)
				.ToList();

			tasks.Add(task);
		}

		return tasks;
	}

	private static DateTime? ParseDate(string value)
	{
		if (string.IsNullOrEmpty(value))
			return null;

		// The exact ISO form is tried first. The fallback uses the machine's current culture, so
		// ambiguous day and month forms depend on that setting.
		if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) &&
			!DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
		{
			return null;
		}

		return date.Date;
	}

	private static DateTime? ParseInstant(string value)
	{
		if (string.IsNullOrEmpty(value))
			return null;

		// Values without an offset are read as local time and converted to UTC; values ending in Z
		// stay unchanged.
		return DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var instant)
			? instant.UtcDateTime
			: null;
	}

	private static void AppendRow(StringBuilder output, IReadOnlyList<string> cells)
	{
		for (var index = 0; index < cells.Count; index++)
		{
			if (index > 0)
				output.Append(',');

			var cell = cells[index] ?? string.Empty;
			// Only cells containing a comma, quote, CR or LF are quoted, with inner quotes
			// doubled, so He said "hi" is written as "He said ""hi""".
			if (cell.IndexOfAny([',', '"', '\n', '\r']) >= 0)
				output.Append('"').Append(cell.Replace("\"", "\"\"", StringComparison.Ordinal)).Append('"');
			else
				output.Append(cell);
		}

		output.Append("\r\n");
	}

	private static List<List<string>> ParseCsv(string content)
	{
		var rows = new List<List<string>>();
		var fields = new List<string>();
		var cell = new StringBuilder();
		var inQuotes = false;

		// Drops a leading byte-order mark so the first header name still matches.
		var text = content.TrimStart('\uFEFF');
		for (var index = 0; index < text.Length; index++)
		{
			var character = text[index];

			if (inQuotes)
			{
				if (character == '"')
				{
					// A doubled quote inside a quoted field is one literal quote; a single quote
					// closes the field.
					if (index + 1 < text.Length && text[index + 1] == '"')
					{
						cell.Append('"');
						index++;
					}
					else
					{
						inQuotes = false;
					}
				}
				else if (character != '\r')
				{
					// A quoted field keeps its own line breaks.
					cell.Append(character);
				}

				continue;
			}

			switch (character)
			{
				// A quote opens quoting even in the middle of a field, and text after the closing
				// quote joins the same cell.
				case '"':
					inQuotes = true;
					break;
				case ',':
					fields.Add(cell.ToString());
					cell.Clear();
					break;
				case '\n':
					fields.Add(cell.ToString());
					cell.Clear();
					rows.Add(fields);
					fields = [];
					break;
				// CR is ignored both here and inside quotes, so CRLF and LF both end a row, and
				// CRLF within a quoted cell becomes LF.
				case '\r':
					break;
				default:
					cell.Append(character);
					break;
			}
		}

		// A trailing newline must not materialise as an extra empty row.
		if (cell.Length > 0 || fields.Count > 0)
		{
			// Captures a final row that has no line break after it.
			fields.Add(cell.ToString());
			rows.Add(fields);
		}

		return rows;
	}
}
