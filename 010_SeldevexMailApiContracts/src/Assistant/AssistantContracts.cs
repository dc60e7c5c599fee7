using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// Turns points the person has written into text.
/// </summary>
public sealed record AssistantComposeRequest(
	// One entry per point, as the person wrote them.
	List<string> Points,
	// What is being written. See AssistantComposeKinds.
	string Kind,
	// The language to write IN; null keeps the language of the points.
	string Language = null,
	// The person's choice of tone; null keeps the wording as it was written.
	string Tone = null,
	// "short", "medium" or "long".
	string Length = null,
	AssistantHints Hints = null)
{
	/// <summary>How many points one call resolves.</summary>
	public const int MaxPoints = 8;

	/// <summary>How long one point may be.</summary>
	public const int MaxPointCharacters = 300;
}

/// <summary>
/// The kinds of text a compose request can ask for.
/// </summary>
public static class AssistantComposeKinds
{
	/// <summary>The body of a mail.</summary>
	public const string Body = "body";

	/// <summary>What a mail or an event is about.</summary>
	public const string Subject = "subject";

	/// <summary>What a calendar invitation's reply says.</summary>
	public const string ResponseMessage = "responseMessage";

	/// <summary>
	/// Every kind constant belongs in this list; a kind left out of it is missing from anything
	/// that reads All.
	/// </summary>
	public static readonly IReadOnlyList<string> All = [Body, Subject, ResponseMessage];
}

/// <summary>The text written for a compose request, and its subject.</summary>
public sealed record AssistantComposeResult(string Text, string Subject);
