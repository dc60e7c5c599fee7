namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>Outcome of resolution.</summary>
public enum Decision
{
    /// <summary>
    /// Resolved proceeds, Ask needs a clarification, None found nothing.
    /// </summary>
    Resolved,
    Ask,
    None,
}
