using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Enums;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// Turns the assistant's reading of a request into targets, rule conditions and
/// actions.
/// </summary>
public sealed partial class TurnResolver
{
    /// <summary>
    /// The outcome of one clarification: the refs taken, the candidates chosen, and any new address
    /// the user typed.
    /// </summary>
    private sealed record Consumed(
        IReadOnlyList<ItemRef> Refs,
        IReadOnlyList<Candidate> Chosen,
        string? NewAddress);

    // The filter arguments a verb may carry.
    private static readonly HashSet<string> FilterArgs = new(StringComparer.Ordinal)
    {
        "sender", "recipient", "folder", "account", "period", "when",
        "attendee", "due", "calendar", "list", "person",
    };

    /// <summary>An account as a candidate.</summary>
    internal static Candidate AccountCandidate(DomainIndex.AccountEntry a, double score, bool exact) =>
        new(ItemRef.Account(a.Id), a.Name, a.Address, null, score, exact);

    /// <summary>
    /// The account a container belongs to.
    /// </summary>
    private Guid? AccountOf(Guid folder) => _index.Containers.FirstOrDefault(c => c.Id == folder)?.AccountId;

    /// <summary>
    /// Destinations get a fixed middle score of 0.5 and are never exact, so they do not outrank an
    /// exact match.
    /// </summary>
    private Candidate Destination(DomainIndex.Container folder) => ContainerToCandidate(folder, 0.5, false);

    /// <summary>A resolved container as a candidate with no score.</summary>
    private Candidate RoleCandidate(DomainIndex.Container c) => ContainerToCandidate(c, 0, false);

    /// <summary>
    /// Whether a ref is a person or group the reading calls an attendee, which no
    /// step argument uses and no other ref holds as a member.
    /// </summary>
    private bool IsUnattachedAttendee(AssistantRef r) =>
        r.Kind is "person" or "group" &&
        r.Role == "attendee" &&
        !R.Steps.Any(s => s.Args.Any(a => a.Ref == r.Id || (a.Refs?.Contains(r.Id) ?? false))) &&
        !R.Refs.Any(x => x.Members?.Contains(r.Id) ?? false);

    /// <summary>
    /// Whether a statement is a positive relationship whose subject is such an
    /// attendee.
    /// </summary>
    private bool IsRelationshipToAttendee(AssistantMemoryStatement s) =>
        s.Predicate == "relationship" && s.Polarity &&
        Ref(s.Subject) is { } p && IsUnattachedAttendee(p);

    /// <summary>
    /// A sender address or domain as a candidate. A given name is shown, with the
    /// address kept beside it.
    /// </summary>
    internal static Candidate SenderCandidate(string addressOrDomain, string? name, double score = 1.0, bool exact = true) =>
        new(ItemRef.Sender(addressOrDomain), name ?? addressOrDomain, name is null ? null : addressOrDomain,
            null, score, exact);

    /// <summary>
    /// The one account whose contacts hold this address; null when none or several do.
    /// </summary>
    private async Task<Guid?> ContactAccountAsync(string address, CancellationToken ct)
    {
        // The contact search is by local part and capped at ten hits, so the exact, case-sensitive
        // email comparison narrows it; two accounts sharing the contact make the result null.
        var id = (await _q.SearchContactsAsync(TextMatch.LocalPart(address), 10, ct).ConfigureAwait(false))
            .Where(c => string.Equals(c.Address, address)).Select(c => c.AccountId).Distinct().ToList();
        // An empty list and a list of two or more both give null; only a single distinct account
        // wins.
        return id.Count == 1 ? id[0] : null;
    }

    /// <summary>
    /// Which account a rule belongs to: the current account when it exists, the only
    /// account when there is just one, and otherwise the one the user picks.
    /// </summary>
    private Guid RuleAccount(AssistantStep step, string saidAs)
    {
        // A current account only counts while the index still holds it; a stale id falls through
        // to the single-account and pick rules.
        if (_t.Request.CurrentAccountId is { } current && _index.Account(current) is { })
        {
            return current;
        }

        if (_index.Accounts.Count == 1) return _index.Accounts[0].Id;
        // With no accounts there is nothing to attach a rule to, so the turn stops here rather
        // than asking.
        if (_index.Accounts.Count == 0) throw new TurnMessageException(AgentMessageKind.Unavailable, saidAs);

        // Account precedence like everything else — not a silent first/only guess.
        var all = _index.Accounts
            .Select(a => new Candidate(ItemRef.Account(a.Id), a.Name, a.Address, null, 0, false)).ToList();
        // Lets the user pick among all accounts instead of silently taking the first; when the
        // pick yields no account that still exists, the turn fails as unavailable.
        var decided = Consume(step.N, "account", ClarificationKind.PickAccount, saidAs, all, false, false, false, null, null).Refs
            .Select(r => r.AccountId).FirstOrDefault(id => id.HasValue && _index.Account(id) is not null);
        return decided ?? throw new TurnMessageException(AgentMessageKind.Unavailable, saidAs);
    }

    // ─── policy actions ────────────────────────────────────────────────

    private static MailFilterActionType? ActionTypeOf(string type) => type switch
    {
        "markRead" => MailFilterActionType.MarkRead,
        "markUnread" => MailFilterActionType.MarkUnread,
        "flag" => MailFilterActionType.Flag,
        "unflag" => MailFilterActionType.ClearFlag,
        "move" => MailFilterActionType.MoveToFolder,
        "archive" => MailFilterActionType.Archive,
        "markJunk" => MailFilterActionType.AlwaysMoveToJunk,
        "markNotJunk" => MailFilterActionType.AlwaysMoveToInbox,
        "delete" => MailFilterActionType.Delete,
        "deletePermanently" => MailFilterActionType.PermanentlyDelete,
        _ => null,
    };

    /// <summary>Whether a condition matches on the sender without negating it.</summary>
    private static bool IsSenderCondition(MailRuleCondition c) =>
        c.Field is MailFilterConditionField.Sender or MailFilterConditionField.SenderDomain &&
        c.Operator is not (MailFilterConditionOperator.NotEquals or MailFilterConditionOperator.NotContains);

    /// <summary>The comparison a condition with this argument value means.</summary>
    private static MailFilterConditionOperator OperatorOf(string op) => op switch
    {
        "notEquals" => MailFilterConditionOperator.NotEquals,
        "contains" => MailFilterConditionOperator.Contains,
        "notContains" => MailFilterConditionOperator.NotContains,
        "startsWith" => MailFilterConditionOperator.StartsWith,
        "endsWith" => MailFilterConditionOperator.EndsWith,
        _ => MailFilterConditionOperator.Equals,
    };

    /// <summary>
    /// A negated operator stays negated when only the end of the value is matched: NotEquals
    /// becomes NotContains, anything else becomes EndsWith.
    /// </summary>
    private static MailFilterConditionOperator SuffixOperator(MailFilterConditionOperator op) =>
        op is MailFilterConditionOperator.NotEquals or MailFilterConditionOperator.NotContains
            ? MailFilterConditionOperator.NotContains
            : MailFilterConditionOperator.EndsWith;

    /// <summary>
    /// Same negation rule as SuffixOperator, but for a match anywhere in the value.
    /// </summary>
    private static MailFilterConditionOperator ContainsOperator(MailFilterConditionOperator op) =>
        op is MailFilterConditionOperator.NotEquals or MailFilterConditionOperator.NotContains
            ? MailFilterConditionOperator.NotContains
            : MailFilterConditionOperator.Contains;

    /// <summary>
    /// An action the resolver may propose, with the step it came from, its
    /// confidence, and whether it is primary and came from the reader.
    /// </summary>
    private sealed record ActionCandidate(AgentAction Action, AssistantStep Step, double Conf, bool Primary, bool FromReader)
    {
        /// <summary>The action's name, for diagnostics.</summary>
        public string Name
        {
            // Computed on every read, never cached.
            get
            {
                // Relies on the record's generated ToString, so the text lists the action's
                // members rather than a fixed name.
                return Action.ToString();
            }
        }

        /// <summary>
        /// Where the candidate stood when BuildCandidates built it.
        /// </summary>
        public int Order { get; init; }

        /// <summary>Whether an answer to the action question names this candidate.</summary>
        public bool Matches(ItemRef r) => r.Kind == ItemKind.Action && r.Id == Name;

        /// <summary>The create and update of the same kind of thing are siblings.</summary>
        public bool IsSiblingOf(ActionCandidate other) => IsCreateUpdatePair(Action, other.Action);
    }

    /// <summary>
    /// A set of accounts, or all of them.
    /// </summary>
    public sealed record AccountScope(IReadOnlyList<Guid>? Ids)
    {
        /// <summary>Every account at once — a request that names none.</summary>
        public static readonly AccountScope All = new((IReadOnlyList<Guid>?)null);

        /// <summary>One account.</summary>
        public static AccountScope Of(Guid id) => new([id]);

        /// <summary>
        /// A null list means every account, which differs from an empty list that names none.
        /// </summary>
        public bool IsAll => Ids is null;
        /// <summary>
        /// Non-null only for a list of exactly one id; an empty list or two ids gives null, and so
        /// does All.
        /// </summary>
        public Guid? One => Ids is [{ } only] ? only : null;
    }

    /// <summary>
    /// The people a request resolved to, and the words that named them.
    /// </summary>
    private sealed partial record PeopleResult;

    /// <summary>
    /// How much an address is known to exist, and whether it was found.
    /// </summary>
    private readonly record struct Evidence(Existence Status, bool Found)
    {
        public static readonly Evidence Plausible = new(Existence.Plausible, false);
        /// <summary>
        /// Confirmed keeps the plausible status and differs only by Found, so Stands treats it the
        /// same as Plausible.
        /// </summary>
        public static readonly Evidence Confirmed = new(Existence.Plausible, true);
        public static readonly Evidence Impossible = new(Existence.Impossible, false);
        public static readonly Evidence Missing = new(Existence.Missing, false);

        /// <summary>Whether the address is plausible.</summary>
        public bool Stands => Status == Existence.Plausible;

        /// <summary>Both sides of a pair of addresses: no surer than the weaker.</summary>
        public Evidence And(Evidence other) =>
            new((Existence)System.Math.Min((int)Status, (int)other.Status), Found || other.Found);
    }
}
