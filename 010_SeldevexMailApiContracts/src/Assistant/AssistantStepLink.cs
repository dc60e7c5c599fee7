using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// Points at an earlier step's output by step number and part.
/// </summary>
public sealed record AssistantStepLink(int Step, string Part);

/// <summary>Controlled upstream link parts. "People" is communication-aware.</summary>
public static class AssistantStepLinkParts
{
	public const string Items = "items";
	public const string People = "people";
	public const string Sender = "sender";
	public const string Recipients = "recipients";
	public const string Attendees = "attendees";
	public const string Organizer = "organizer";

	/// <summary>
	/// Lists every link part, in declaration order.
	/// </summary>
	public static readonly IReadOnlyList<string> All =
	[
		Items, People, Sender, Recipients, Attendees, Organizer,
	];
}

/// <summary>Singular vs plural mean different things per command — the meaning
/// lives in the executor, not here.</summary>
public static class AssistantScopes
{
	public const string All = "all";
	public const string One = "one";
	public const string CountPrefix = "count:";
	public const string OrdinalPrefix = "ordinal:";
	public const string Latest = "superlative:latest";
	public const string Oldest = "superlative:oldest";

	/// <summary>
	/// Accepts the four fixed scopes, or a prefix followed by a positive integer, e.g. "count:3"
	/// passes while "count:0" and "ordinal:x" fail.
	/// </summary>
	public static bool IsKnown(string scope) =>
		scope is All or One or Latest or Oldest ||
		(scope is not null &&
		 (scope.StartsWith(CountPrefix, System.StringComparison.Ordinal) ||
		  scope.StartsWith(OrdinalPrefix, System.StringComparison.Ordinal)) &&
		 int.TryParse(scope[(scope.IndexOf(':') + 1)..], out var n) && n > 0);
}

public sealed record AssistantCondition(string Kind, string Text);
