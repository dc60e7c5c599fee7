using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>The predicates a memory statement may carry.</summary>
public static class AssistantMemoryPredicates
{
	public static readonly IReadOnlyList<string> All =
	[
		"synonym", "label", "nickname", "relationship", "group", "default", "preference",
	];
}

/// <summary>The fields a rule condition may read.</summary>
public static class AssistantRuleFields
{
	public static readonly IReadOnlyList<string> All = ["from", "subject", "body", "hasAttachments", "importance"];
}

/// <summary>The comparisons a rule condition may make.</summary>
public static class AssistantRuleOperators
{
	public static readonly IReadOnlyList<string> All = ["equals", "notEquals", "contains", "notContains", "startsWith", "endsWith"];
}

/// <summary>The actions a rule may take.</summary>
public static class AssistantRuleActions
{
	public static readonly IReadOnlyList<string> All =
	[
		"markRead", "markUnread", "flag", "unflag", "move", "archive", "markJunk", "markNotJunk", "delete", "deletePermanently",
	];
}
