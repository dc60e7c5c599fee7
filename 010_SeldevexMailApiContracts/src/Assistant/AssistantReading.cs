using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// A request as understood; V records the contract version, Steps are ordered and Ref resolves ids
/// against Refs.
/// </summary>
public sealed record AssistantReading(
	int V,
	string Kind,
	string Lang,
	AssistantRefusal Refusal,
	List<AssistantStep> Steps,
	List<AssistantRef> Refs,
	List<AssistantMemoryStatement> Memory,
	AssistantDiscourse Discourse,
	double Conf)
{
	public const int CurrentVersion = 1;
	public const int MaxSteps = 5;

	/// <summary>
	/// Builds a refusal with empty steps and refs, Command kind and zero confidence.
	/// </summary>
	public static AssistantReading Refused(string reason, string say = null)
		=> new(
			V: CurrentVersion,
			Kind: AssistantReadingKinds.Command,
			Lang: null,
			Refusal: new AssistantRefusal(reason, say),
			Steps: [],
			Refs: [],
			Memory: null,
			Discourse: null,
			Conf: 0);

	/// <summary>Resolve a model ref id against this reading's defeasible table.</summary>
	public AssistantRef Ref(string id) => id is null ? null : Refs?.Find(r => r.Id == id);
}
