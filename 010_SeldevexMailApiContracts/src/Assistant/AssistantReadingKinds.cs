using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>What the utterance is. Orthogonal to steps.</summary>
public static class AssistantReadingKinds
{
	public const string Command = "command";
	public const string Question = "question";
	public const string Teach = "teach";
	public const string Correct = "correct";
	public const string Cancel = "cancel";
	public const string Confirm = "confirm";
	public const string Chat = "chat";

	/// <summary>
	/// Lists every known kind, in declaration order.
	/// </summary>
	public static readonly IReadOnlyList<string> All =
	[
		Command, Question, Teach, Correct, Cancel, Confirm, Chat,
	];
}
