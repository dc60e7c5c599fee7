using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// These values are the exact strings sent over JSON. Changing one breaks matching with the other
/// side.
/// </summary>
public static class AssistantScreenKinds
{
	public const string Mail = "mail";
	public const string Draft = "draft";
	public const string Event = "event";
	public const string Task = "task";
	public const string Contact = "contact";
	public const string Folder = "folder";
	public const string List = "list";

	/// <summary>
	/// A new constant must also be added here, or checks against All will reject it.
	/// </summary>
	public static readonly IReadOnlyList<string> All = [Mail, Draft, Event, Task, Contact, Folder, List];
}

public static class AssistantRefKinds
{
	public const string Person = "person";
	public const string Group = "group";
	public const string Org = "org";
	public const string Account = "account";
	public const string Container = "container";
	public const string Item = "item";
	public const string Time = "time";
	public const string Content = "content";
	public const string Self = "self";
	public const string Rule = "rule";
	public const string Unknown = "unknown";

	public static readonly IReadOnlyList<string> All = [Person, Group, Org, Account, Container, Item, Time, Content, Self, Rule, Unknown];
}

public static class AssistantWellKnown
{
	public const string Inbox = "inbox";
	public const string Sent = "sent";
	public const string Archive = "archive";
	public const string Trash = "trash";
	public const string Junk = "junk";
	public const string Drafts = "drafts";
	public const string Starred = "starred";
	public const string Important = "important";
	/// <summary>
	/// The camelCase spelling here is part of the wire value, unlike the other lowercase names.
	/// </summary>
	public const string PrimaryCalendar = "primaryCalendar";
	public const string DefaultTaskList = "defaultTaskList";

	public static readonly IReadOnlyList<string> All =
	[
		Inbox, Sent, Archive, Trash, Junk, Drafts, Starred, Important, PrimaryCalendar, DefaultTaskList
	];
}

/// <summary>
/// Every field is optional and defaults to null, so a props object with no keys is valid and
/// carries nothing.
/// </summary>
public sealed record AssistantRefProps(
	[property: JsonPropertyName("itemType")] string ItemType = null,
	[property: JsonPropertyName("state")] List<string> State = null,
	[property: JsonPropertyName("topic")] string Topic = null,
	[property: JsonPropertyName("thread")] string Thread = null,
	[property: JsonPropertyName("domain")] string Domain = null,
	[property: JsonPropertyName("ordinal")] int? Ordinal = null,
	[property: JsonPropertyName("provider")] string Provider = null,
	[property: JsonPropertyName("wellKnown")] string WellKnown = null,
	[property: JsonPropertyName("type")] string Type = null);

/// <summary>
/// Required here is a DataAnnotations attribute, which System.Text.Json does not enforce. Missing
/// id, kind, by, text or norm still deserialize as null unless the caller runs validation.
/// </summary>
public sealed record AssistantRef(
	[property: Required]
	[property: JsonPropertyName("id")]
	string Id,
	[property: Required]
	[property: JsonPropertyName("kind")]
	string Kind,
	[property: Required]
	[property: JsonPropertyName("by")]
	string By,
	[property: Required]
	[property: JsonPropertyName("text")]
	string Text,
	[property: Required]
	[property: JsonPropertyName("norm")]
	string Norm,
	[property: JsonPropertyName("role")] string Role = null,
	[property: JsonPropertyName("kinds")] List<string> Kinds = null,
	[property: JsonPropertyName("members")] List<string> Members = null,
	[property: JsonPropertyName("props")] AssistantRefProps Props = null,
	[property: JsonPropertyName("time")] AssistantTime Time = null,
	[property: JsonPropertyName("content")] AssistantContent Content = null,
	[property: JsonPropertyName("conf")] double Conf = 1,
	[property: JsonPropertyName("alt")] List<AssistantRefAlternative> Alt = null,
	[property: JsonPropertyName("rule")] AssistantRule Rule = null);

/// <summary>
/// The JSON name "confidence" differs from the property name Conf. Conf has no default, so a
/// payload without "confidence" deserializes it as 0, not 1.
/// </summary>
public sealed record AssistantAlternative(
	[property: Required]
	[property: JsonPropertyName("action")]
	string Action,
	[property: JsonPropertyName("confidence")] double Conf);
