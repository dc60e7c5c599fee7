using Seldevex.Agent.Runtime.Clarify;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// Ranks candidates and decides whether one is unambiguously the intended target (Calendar-agent
/// §11.1, §14.4). Resolve confidently when the target is unambiguous; ask when it is not.
/// </summary>
public static class Ranking
{
    /// <summary>The most options a clarification ever lists (Calendar-agent §8.3, §14.3).</summary>
    public const int MaxOptions = 50;

    /// <summary>Decides whether a candidate is unambiguously the intended target (Calendar-agent §11.1).</summary>
    public static (Decision Decision, Candidate? Best, List<Candidate> Ranked) Decide(IEnumerable<Candidate> candidates, double resolveMin, double margin)
    {
        // Best-scoring candidate per target; a provider/token can surface the same item twice.
        var ranked = candidates
            .GroupBy(c => c.Ref.Key)
            .Select(g => g.OrderByDescending(c => c.Score).First())
            .OrderByDescending(c => c.Score)
            .ThenBy(c => c.Title, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // No candidates at all yields None rather than Ask, so callers can tell "nothing matched"
        // from "several matched".
        if (ranked.Count == 0)
        {
            return (Decision.None, null, ranked);
        }

        var top = ranked[0];
        // A lone candidate is measured against 0, so it only needs to reach resolveMin and margin
        // on its own score.
        var second = ranked.Count > 1 ? ranked[1].Score : 0;

        // A strong winner that leads the runner-up by the margin resolves.
        if (top.Score >= resolveMin && top.Score - second >= margin)
        {
            // Example: resolveMin 0.8, margin 0.2, scores 0.9 and 0.6 resolve; 0.9 and 0.8 fall
            // through.
            return (Decision.Resolved, top, ranked);
        }

        // Exhaustive matching: one identical result is safe to use even if weaker fuzzy matches exist.
        if (top.Score >= 0.999 && ranked.Count(c => c.Score >= 0.999) == 1)
        {
            // Reached only when the margin test failed; a single near-1 score still wins, but two
            // exact matches always ask.
            return (Decision.Resolved, top, ranked);
        }

        // Best is still returned on Ask so the caller can lead the option list with it.
        return (Decision.Ask, top, ranked);
    }
}
