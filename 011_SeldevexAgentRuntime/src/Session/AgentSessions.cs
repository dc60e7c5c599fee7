using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Session;

/// <summary>
/// Options for a named agent session: each logical owner gets its own conversation, while
/// the brain stays shared.
/// </summary>
public sealed record AgentSessionOptions(string? Name = null);

/// <summary>
/// Rolling window of recent turns with the grammar of pronoun resolution: "send it" and
/// "do the second one" resolve against what was just done, "reply to them" against who it was
/// about. Entries expire after <see cref="MaxAge"/>; the most recent plan-bearing turn is what
/// pronouns chain to.
/// </summary>
public sealed class ConversationContext
{
    public static readonly TimeSpan MaxAge = TimeSpan.FromMinutes(10);

    /// <summary>
    /// How many turns a pronoun's antecedent may lie back. Older turns are dropped when a new
    /// one is added.
    /// </summary>
    public const int MaxTurns = 5;

    private readonly List<Turn> _turns = new();

    public IReadOnlyList<Turn> Turns(DateTime now)
    {
        lock (_turns)
        {
            // Expiry happens on read, under the same lock as Add, so a caller never sees a turn
            // older than MaxAge relative to the time it passes in.
            _turns.RemoveAll(t => now - t.At > MaxAge);
            // A copy is returned so callers can enumerate it while another thread adds or clears.
            return _turns.ToList();
        }
    }

    public Turn? Last(DateTime now) => Turns(now).LastOrDefault();

    /// <summary>The most recent turn whose resolved plan can be reused — the pronoun anchor.</summary>
    public Turn? LastWithPlan(DateTime now) => Turns(now).LastOrDefault(t => t.Plan is not null);

    public void Add(Turn turn)
    {
        lock (_turns)
        {
            _turns.Add(turn);
            while (_turns.Count > MaxTurns) _turns.RemoveAt(0);
        }
    }

    public void Clear()
    {
        lock (_turns)
        {
            _turns.Clear();
        }
    }

    /// <summary>
    /// The conversation to show the reading layer: recent turns and their actions, so it can
    /// resolve "archive that too" without being handed batch ids, and so a wrong old reading
    /// stops being sticky. Outcomes stay in-process — they can be large and the model does not
    /// need them to narrate.
    /// </summary>
    public List<AssistantPreviousTurn>? Previous(DateTime now)
    {
        // Only the last two live turns are shown. The 600-second filter matches MaxAge of ten
        // minutes, so it rarely drops anything that survived the expiry in Turns.
        var previous = Turns(now)
            .TakeLast(2)
            .Select(t => new AssistantPreviousTurn(t.Text, t.Actions, (int)Math.Max(0, (now - t.At).TotalSeconds)))
            .Where(p => p.AgoSeconds <= 600)
            .ToList();
        return previous.Count == 0 ? null : previous;
    }

    /// <summary>
    /// What a pronoun right after an action means: the items of the given kind touched by the
    /// most recent turn that has an outcome.
    /// </summary>
    public IReadOnlyList<ItemRef> LastTouched(DateTime now, ItemKind kind)
    {
        var last = Turns(now).LastOrDefault(t => t.Outcome is not null);
        // Only the latest turn with an outcome counts. If that turn touched nothing of this kind,
        // the result is empty even when an older turn did.
        return last?.Outcome?.Steps.SelectMany(s => s.Touched).Where(i => i.Kind == kind).ToList() ?? [];
    }

    /// <summary>
    /// The people of the most recent turn that has any: those in the asked role if that turn
    /// has them, otherwise everyone the turn named, so "email back" after a CC read still
    /// finds the sender.
    /// </summary>
    public IReadOnlyList<Recipient> LastPeople(DateTime now, string? role)
    {
        foreach (var turn in Turns(now).Reverse())
        {
            // A role that is present but has an empty list falls through to the merged list of the
            // same turn, not to an older turn.
            if (role is not null && turn.People.TryGetValue(role, out var asked) && asked.Count > 0)
                return asked;

            // Otherwise anything sayable: a digest turn "summarize it for them" means the
            // people it LISTED even though the frame role is conversation (no "email" here).
            var any = turn.People.Values.SelectMany(v => v).DistinctBy(r => r.Address.ToLowerInvariant()).ToList();
            // Addresses are de-duplicated ignoring case, so someone listed in both "to" and "cc"
            // appears once. The first occurrence is kept.
            if (any.Count > 0) return any;
        }

        return Array.Empty<Recipient>();
    }

    public sealed class Turn
    {
        public required DateTime At { get; init; }
        public required string Text { get; init; }
        public required AssistantReading Reading { get; init; }
        public ResolvedPlan? Plan { get; set; }
        public PlanOutcome? Outcome { get; set; }

        /// <summary>
        /// Once a plan is resolved, its steps win over the reading's raw steps. Before that, the
        /// reading's action names are used as given.
        /// </summary>
        public List<string> Actions => Plan?.Steps.Select(s => s.Action.ToString()).ToList()
                                       ?? Reading.Steps.Select(s => s.Action).ToList();

        /// <summary>
        /// The people of the turn, keyed by role ("to", "cc") — "send it to someone cc me"
        /// needs both next time as much as "to" alone.
        /// </summary>
        public Dictionary<string, List<Recipient>> People { get; } = new(StringComparer.Ordinal);
    }
}

/// <summary>
/// Standing preferences folded into hand-off hints: learned memory (signoff, tone, language),
/// never anything stateful — what was sent, where it is filed, which message a pronoun means.
/// Recipient facts WIN over sender facts in the merge: the person you are emailing is who the
/// draft is FOR. Tone and signoff take closed values only; an entry that does not fit its axis
/// is ignored.
/// </summary>
public static class HintBuilder
{
    public static AssistantHints? Build(
        AgentBrain brain,
        IReadOnlyList<Recipient> recipients,
        Guid? accountId,
        string? contentLanguage,
        string? contentTone,
        string? contentLength)
    {
        // FIELD BY FIELD, highest precedence first: the language of ONE known recipient is
        // not a claim about a group written TO several people — so never the first entry in
        // the list; stated facts only, and an axis only when its facts AGREE.
        string? Agree(IEnumerable<string?> values)
        {
            // With two recipients whose stated languages are "en" and "fr", there are two distinct
            // values, so the result is null and the content language is used. "en" and "EN" count
            // as one value.
            var stated = values.Where(v => v is not null).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            return stated.Count == 1 ? stated[0] : null;
        }

        // Recipient facts come first. The content value is used only when the recipients do not
        // agree, and the account value only when both of those are null.
        string? language = Agree(recipients.Select(r => Stated(brain, BrainSubject.Contact(r.Address).Key, "language"))) ?? contentLanguage;
        string? tone = Agree(recipients.Select(r => Stated(brain, BrainSubject.Contact(r.Address).Key, "tone"))) ?? contentTone;
        string? signoff = null;
        if (accountId is { } id)
        {
            var key = BrainSubject.Account(id).Key;
            language ??= Stated(brain, key, "language");
            tone ??= Stated(brain, key, "tone");
            signoff = Stated(brain, key, "signoff");
        }

        // The self signoff is a fallback for when no account is given or the account states none.
        signoff ??= Stated(brain, BrainSubject.Self().Key, "signoff");

        // Tone is matched ignoring case but lowercased on output, so "Formal" and "formal" both
        // pass. Signoff is matched ordinally, so a stored signoff must match a listed value
        // exactly, case included.
        tone = AssistantHints.Tones.Contains(tone ?? "", StringComparer.OrdinalIgnoreCase) ? tone : null;
        signoff = AssistantHints.Signoffs.Contains(signoff ?? "", StringComparer.Ordinal) ? signoff : null;
        var length = AssistantHints.Lengths.Contains(contentLength ?? "", StringComparer.OrdinalIgnoreCase)
            ? contentLength!.ToLowerInvariant() : null;
        // With no axis set, null is returned instead of an empty hints object.
        return language is null && tone is null && length is null && signoff is null
            ? null : new AssistantHints(language, tone?.ToLowerInvariant(), length, signoff);
    }

    /// <summary>
    /// Learned (`Source == 0`) facts carry their key in the value, `"{key}={value}"`. An entry
    /// from any other source never qualifies as a standing preference.
    /// </summary>
    private static string? Stated(AgentBrain brain, string subjectKey, string key) =>
        brain.PreferencesFor(subjectKey)
             .Where(e => e.Source == default
                         && e.Value.StartsWith(key + "=", StringComparison.Ordinal))
             .Select(e => e.Value[(key.Length + 1)..])
             .FirstOrDefault();
}
