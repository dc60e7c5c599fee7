using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>The predicates a memory statement may carry.</summary>
public static class AssistantMemoryPredicates
{
	public const string Synonym = "synonym";
	public const string Label = "label";
	public const string Nickname = "nickname";
	public const string Relationship = "relationship";
	public const string Group = "group";
	public const string Default = "default";
	public const string Preference = "preference";

	public static readonly IReadOnlyList<string> All =
	[
		Synonym, Label, Nickname, Relationship, Group, Default, Preference,
	];
}

/// <summary>The fields a rule condition may read.</summary>
public static class AssistantRuleFields
{
	public const string From = "from";
	public const string Subject = "subject";
	public const string Body = "body";
	public const string HasAttachments = "hasAttachments";
	public const string Importance = "importance";

	public static readonly IReadOnlyList<string> All = [From, Subject, Body, HasAttachments, Importance];
}

/// <summary>The comparisons a rule condition may make.</summary>
public static class AssistantRuleOperators
{
	public const string EqualTo = "equals";
	public const string NotEquals = "notEquals";
	public const string Contains = "contains";
	public const string NotContains = "notContains";
	public const string StartsWith = "startsWith";
	public const string EndsWith = "endsWith";

	public static readonly IReadOnlyList<string> All = [EqualTo, NotEquals, Contains, NotContains, StartsWith, EndsWith];
}

/// <summary>The actions a rule may take.</summary>
public static class AssistantRuleActions
{
	public const string MarkRead = "markRead";
	public const string MarkUnread = "markUnread";
	public const string Flag = "flag";
	public const string Unflag = "unflag";
	public const string Move = "move";
	public const string Archive = "archive";
	public const string MarkJunk = "markJunk";
	public const string MarkNotJunk = "markNotJunk";
	public const string Delete = "delete";
	public const string DeletePermanently = "deletePermanently";

	public static readonly IReadOnlyList<string> All =
	[
		MarkRead, MarkUnread, Flag, Unflag, Move, Archive, MarkJunk, MarkNotJunk, Delete, DeletePermanently,
	];
}
