namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// The body of a draft: its text, how the text came to be, and the language it is written in.
/// </summary>
public sealed record DraftBody(string Text, BodyKind Kind, string? Language);
