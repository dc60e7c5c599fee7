namespace Seldevex.Core.Domain.Models.Intelligence;

/// <summary>
/// The three independently derived facts surfaced in a message view. Future surfaces should add a
/// value here instead of overloading existing semantics.
/// </summary>
public enum IntelligenceFactKind
{
    /// <summary>
    /// Implicit values 0 to 2; append new kinds to keep existing numbers.
    /// </summary>
    Priority,
    Headline,
    Briefing
}
