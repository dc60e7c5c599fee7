using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// Name is required; Ref, Refs and Value all default to null.
/// </summary>
public sealed record AssistantArg(
	string Name,
	string Ref = null,
	List<string> Refs = null,
	string Value = null);
