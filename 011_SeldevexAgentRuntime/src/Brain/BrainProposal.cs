namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// A memory the agent has concluded is worth keeping but has not yet been shown to the user.
/// </summary>
public sealed record BrainProposal(
	System.Guid Id,
	BrainEntryKind Kind,
	BrainSubject Subject,
	string Value,
	// What the user said, kept so the review sheet can show the evidence beside the conclusion.
	string SaidAs)
{
	// The same memory arrives in several phrasings. This collapses them into one review item.
	public string Signature => $"{Kind}|{Subject.Key}|{Value}";
}
