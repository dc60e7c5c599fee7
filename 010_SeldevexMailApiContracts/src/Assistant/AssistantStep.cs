using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldevex.Mail.Api.Contracts.Assistant;

public sealed record AssistantStep(
	int N,
	string Action,
	string On,
	AssistantStepLink From,
	string Scope,
	bool Neg,
	AssistantCondition Cond,
	List<AssistantArg> Args,
	double Conf,
	List<AssistantAlternative> Alt,
	string Gloss)
{
	/// <summary>The live-only On value: the action applies to the current document selection.</summary>
	public const string OnSelection = "selection";

	/// <summary>The named argument, defeasibility intact.</summary>
	public AssistantArg Arg(string name)
		=> Args?.Find(
			a => string.Equals(a.Name, name, StringComparison.Ordinal)
			);

	/// <summary>First resolved ref id in a named argument (singular position). Null while the link
	/// is unresolved or the argument is absent.</summary>
	public string RefId(string name)
	{
		// A single Ref wins over Refs, so a singular position still reads a plural argument's
		// first id.
		var arg = Arg(name);
		return arg?.Ref ?? arg?.Refs?.FirstOrDefault();
	}

	/// <summary>All resolved ref ids in a named argument (plural position, e.g. a draft recipient
	/// list). Empty while unresolved.</summary>
	public IReadOnlyList<string> RefIds(string name)
	{
		var arg = Arg(name);
		if (arg is null)
			return new List<string>();

		// An empty Refs list falls back to Ref, so a singular arg yields a one-item list.
		return arg.Refs is { Count: > 0 } refs
			? refs
			: arg.Ref is null ? [] : [arg.Ref];
	}

	/// <summary>
	/// The literal value only; null when absent or when the argument carries only refs.
	/// </summary>
	public string Literal(string name) => Arg(name)?.Value;
}
