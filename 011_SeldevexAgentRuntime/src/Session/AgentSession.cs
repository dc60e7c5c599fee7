using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Resolve;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Session;

/// <summary>
/// One assistant conversation (plan §6). State lives in the conversation; the
/// memory behind it is the <see cref="AgentBrain"/>'s.
/// </summary>
public sealed class AgentSession(
    IReadingClient reader,
    IAgentDomainQueries queries,
    AgentBrain brain,
    IAgentClock clock,
    IAgentPrompter prompter,
    AgentSessionOptions? options = null) : IAgentSession, IAsyncDisposable
{
    private readonly IReadingClient _reader = reader;
    private readonly IAgentDomainQueries _queries = queries;
    private readonly AgentBrain _brain = brain;
    private readonly IAgentClock _clock = clock;
    private readonly IAgentPrompter _prompter = prompter;
    private readonly Proposals _proposals = new(brain);
    private readonly ConversationContext _context = new();
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Whether compose steps write their bodies. Defaults on.
    /// </summary>
    public bool ComposeEnabled { get; set; } = true;
    public AgentSessionOptions Options { get; } = options ?? new AgentSessionOptions();

    /// <summary>What the conversation can say about — for the review surface (plan §15.9).</summary>
    public ConversationContext Context => _context;

    private TurnState? _turn;
    private ResolvedPlan? _lastPlan;
    private ConversationContext.Turn? _lastTurn;

    /// <summary>A clarification still open, for the review surface (plan §15.7).</summary>
    public Clarification? PendingClarification => _turn?.Pending?.Clarification;

    public async Task<AgentTurn> HandleAsync(AgentRequest request, CancellationToken ct)
    {
        // One request or answer at a time: turn state, last plan and last turn are shared by
        // HandleAsync, AnswerAsync and ConfirmAsync, so the gate serialises them. ReportAsync
        // does not take it.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // A new request abandons any clarification still open, so a stale answer no longer
            // matches and AnswerAsync returns nothing.
            _turn = null;
            DateTime now = _clock.LocalNow;
            AssistantReading reading = request.PreRead
                ?? await _reader.ReadAsync(BuildReadRequest(request, now), ct).ConfigureAwait(false);
            // A reading passed in by the caller is validated the same way as one fetched from the
            // reader.
            reading = ReadingValidator.Validate(reading).Reading;
            TurnState turn = new() { Request = request, Reading = reading, StartedAt = now };
            // Recorded before any early return so Finish can add the turn to the conversation
            // whatever the outcome.
            _lastTurn = new ConversationContext.Turn { At = now, Text = request.Text, Reading = reading };

            if (reading.Refusal is { } refusal)
            {
                // Unknown refusal reasons fall back to NotUnderstood rather than failing.
                AgentMessageKind kind = refusal.Reason switch
                {
                    "standingRule" => AgentMessageKind.StandingRuleRefused,
                    "outOfScope" or "injection" => AgentMessageKind.OutOfScope,
                    _ => AgentMessageKind.NotUnderstood
                };
                return Finish(turn, new AgentTurn.Message(kind, refusal.Say));
            }

            if (reading.Kind == "cancel")
                return Finish(turn, AgentTurn.Nothing.Instance);

            if (reading.Kind == "confirm")
                return Finish(turn, _lastPlan is { } last ? new AgentTurn.Plan(last) : AgentTurn.Nothing.Instance);

            // Chat with nothing to do is out of scope.
            if (reading.Kind == "chat" && reading.Steps.Count == 0)
                return Finish(turn, new AgentTurn.Message(AgentMessageKind.OutOfScope));

            // "From now on, when I ask ..." — every step carries the _when_ —
            // is re-filed as teaching, keeping only its defaults and
            // preferences (design/17).
            if (reading.Steps.Count > 0
                && reading.Steps.All(s => s.Cond is not null)
                && (reading.Memory?.Any(m => m.Basis == "stated"
                    && m.Predicate is "default" or "preference") ?? false))
            {
                // Steps are dropped and only defaults and preferences are kept, so synonyms or
                // labels stated alongside the rule are not learned.
                reading = reading with
                {
                    Kind = "teach",
                    Steps = new(),
                    Memory = reading.Memory!.Where(m => m.Predicate is "default" or "preference").ToList()
                };
                // Turn and last turn are rebuilt so later checks and the conversation record see
                // the re-filed reading, not the original one.
                turn = new() { Request = request, Reading = reading, StartedAt = now };
                _lastTurn = new ConversationContext.Turn { At = now, Text = request.Text, Reading = reading };
            }

            // A bare teaching that came out shaped as a command: no selection,
            // a stated synonym, label, nickname, relationship or group that is
            // the whole request, and no condition or find among the steps.
            if (reading.Steps.Count > 0
                && reading.Kind == "command"
                && request.Selection is null
                && (reading.Memory?.Any(
                        m => m.Basis == "stated"
                          && m.Predicate is "synonym" or "label" or "nickname" or "relationship" or "group"
                          && TextMatch.Key(m.SaidAs) == TextMatch.Key(request.Text))
                    ?? false)
                && reading.Steps.All(s => s.Cond is null && !AssistantActionCatalog.IsFind(s.Action)))
            {
                // Its memory entries are kept as they are. Only the steps go, so nothing runs and
                // the teaching is still remembered.
                reading = reading with { Kind = "teach", Steps = new() };
                turn = new() { Request = request, Reading = reading, StartedAt = now };
                _lastTurn = new ConversationContext.Turn { At = now, Text = request.Text, Reading = reading };
            }

            // A standing rule is a sentence about what to do whenever something
            // happens — "when someone says thanks, mark it read" — not an
            // instruction to do it now (design/17). Carrying the condition out
            // as though this were a command would act on what is in view.
            if (reading.Steps.Any(s => s.Cond is not null))
            {
                // The follow-up offers the same steps once, without their conditions and without
                // memory, so accepting it acts now and teaches nothing.
                AssistantReading ruleDraft = reading with
                {
                    Steps = reading.Steps.Select(s => s with { Cond = null }).ToList(),
                    Memory = []
                };
                // Steps with no gloss are skipped. If none has one, the message carries null
                // rather than an empty string.
                string gloss = string.Join(" ", reading.Steps.Select(s => s.Gloss).Where(g => g is not null));
                return Finish(turn, new AgentTurn.Message(
                    AgentMessageKind.StandingRuleRefused,
                    gloss.Length == 0 ? null : gloss,
                    [new AgentFollowUp(AgentFollowUpKind.RunOnce, gloss, ruleDraft)]));
            }

            // A reading with nothing to do, nothing to remember and nothing to
            // undo gets the kind's own line.
            if (reading.Steps.Count == 0 && (reading.Memory?.Count ?? 0) == 0
                && reading.Discourse?.Undo != true)
            {
                // An undo with no steps and no memory still gets through to resolution, because it
                // has its own work to do.
                AgentMessageKind kind = reading.Kind == "question"
                    ? AgentMessageKind.QuestionNeedsLanguageModel
                    : AgentMessageKind.NotUnderstood;
                return Finish(turn, new AgentTurn.Message(kind));
            }

            // Stored only now, so every early return above leaves no turn open for AnswerAsync.
            _turn = turn;
            return await RunAsync(ct).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<AgentTurn> AnswerAsync(ClarificationAnswer answer, CancellationToken ct)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // An answer for any clarification but the open one is ignored, including one left over
            // from an abandoned turn.
            if (_turn?.Pending is not { } pending || pending.Clarification.Id != answer.Id)
                return AgentTurn.Nothing.Instance;
            if (answer.Cancelled) { _turn = null; return AgentTurn.Nothing.Instance; }
            // Filed under the step that asked, then resolution runs again from the start with
            // every answer so far.
            _turn.Answers[pending.Path] = answer;
            _turn.Pending = null;
            return await RunAsync(ct).ConfigureAwait(false);
        }
        finally { _gate.Release(); }
    }

    public async Task<AgentTurn> ConfirmAsync(PlanConfirmation confirmation, CancellationToken ct)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_lastPlan is null || _lastPlan.Id != confirmation.PlanId)
                return AgentTurn.Nothing.Instance;
            // Accepted steps, with dependants dropped.
            List<ResolvedStep> accepted = _lastPlan.Steps
                .Where(s => confirmation.AcceptedSteps.Contains(s.N)).ToList();
            // Repeated until nothing more is dropped: a step whose parent was rejected or dropped
            // is dropped too, so every dependant down the chain goes.
            int before;
            do
            {
                before = accepted.Count;
                accepted = accepted.Where(s => s.DependsOn is null || accepted.Any(a => a.N == s.DependsOn)).ToList();
            }
            while (accepted.Count != before);
            if (accepted.Count == 0)
                return AgentTurn.Nothing.Instance;
            // The confirmed plan replaces the last plan, so a second confirmation can only narrow it
            // further.
            ResolvedPlan confirmed = _lastPlan with { Steps = accepted };
            _lastPlan = confirmed;
            ConversationContext.Turn? owner = _lastTurn?.Plan?.Id == confirmed.Id
                ? _lastTurn
                : _context.Turns(_clock.LocalNow).LastOrDefault(t => t.Plan?.Id == confirmed.Id);
            if (owner is not null) owner.Plan = confirmed;
            return new AgentTurn.Plan(confirmed);
        }
        finally { _gate.Release(); }
    }

    public async Task ReportAsync(PlanOutcome outcome, CancellationToken ct)
    {
        // The turn that produced this plan, read by its id — not the last one,
        // whose plan a newer reading may have replaced while this one
        // answered (design/19, design/08).
        ConversationContext.Turn? turn = _context.Turns(_clock.LocalNow)
                .LastOrDefault(t => t.Plan?.Id == outcome.PlanId)
            ?? _lastTurn;
        if (turn is not null)
            turn.Outcome = outcome;

        // Proposals are shown once something was done, and dropped otherwise.
        if (outcome.Steps.Any(s => s.Status == StepStatus.Done))
            await _proposals.ShowAsync(_prompter, ct).ConfigureAwait(false);
        else
            _proposals.Clear();
    }

    public void Reset()
    {
        _turn = null;
        _lastPlan = null;
        _lastTurn = null;
        _context.Clear();
        _proposals.Clear();
    }

    public ValueTask DisposeAsync() { Reset(); return ValueTask.CompletedTask; }

    public IReadOnlyList<BrainProposal> PendingProposals => _proposals.Pending;

    public Task AnswerProposalAsync(BrainProposal proposal, bool yes, CancellationToken ct)
        => _proposals.AnswerAsync(proposal, yes, ct);

    // ------------------------------------------------------------------

    private async Task<AgentTurn> RunAsync(CancellationToken ct)
    {
        TurnState turn = _turn!;
        // The index is loaded on every run, including the run after each clarification answer, so
        // it reflects the current domain.
        DomainIndex index = await DomainIndex.LoadAsync(_queries, ct).ConfigureAwait(false);
        TurnResolver resolver = new(turn, index, _brain, _queries, _clock, _context);
        // These lists are cleared because a resumed turn resolves again from scratch, and entries
        // from the earlier pass would otherwise be doubled.
        turn.Learned.Clear();
        turn.Proposals.Clear();
        turn.Forget.Clear();
        turn.MemoryMessages.Clear();
        turn.Composes.Clear();
        turn.People.Clear();

        try
        {
            ResolvedPlan plan = await resolver.ResolveAsync(ct).ConfigureAwait(false);
            // Learned facts are written before composing, so hints built for a draft already see
            // what this turn taught.
            await WriteLearnedAsync(turn, ct).ConfigureAwait(false);

            // Compose steps with their own model call (design/05): the drafted
            // markers are filled by the reader here, then handed to the agent
            // exactly as typed bodies — with a per-recipient language hint when
            // there is one (design/20, design/21).
            plan = await ComposeAsync(turn, plan, ct).ConfigureAwait(false);

            if (plan.Steps.Count == 0)
            {
                // Remembering and forgetting are complete answers; proposals
                // left over mean the request could not be resolved.
                AgentMessageKind kind = turn.MemoryMessages.Contains(AgentMessageKind.Remembered)
                    ? AgentMessageKind.Remembered
                    : turn.MemoryMessages.Contains(AgentMessageKind.Forgotten)
                        ? AgentMessageKind.Forgotten
                        : turn.Proposals.Count > 0
                            ? AgentMessageKind.CannotResolve
                            : AgentMessageKind.NotUnderstood;
                // Proposals are queued and shown straight away here, since no plan will come back
                // to be reported on.
                foreach (BrainProposal p in turn.Proposals) _proposals.Queue(p);
                _turn = null;
                AgentTurn message = Finish(turn, new AgentTurn.Message(kind, turn.Reading.Memory?.FirstOrDefault()?.SaidAs));
                await _proposals.ShowAsync(_prompter, ct).ConfigureAwait(false);
                return message;
            }

            foreach (BrainProposal p in turn.Proposals) _proposals.Queue(p);
            // Only a plan with steps becomes the one that ConfirmAsync and a "confirm" reading
            // refer to.
            _lastPlan = plan;
            _turn = null;
            if (_lastTurn is not null)
            {
                _lastTurn.Plan = plan;
                // Recipients resolved this turn are kept on the conversation turn so later
                // requests can refer back to them.
                foreach (var (key, recipients) in turn.People)
                    _lastTurn.People[key] = recipients;
            }
            return Finish(turn, new AgentTurn.Plan(plan));
        }
        catch (NeedsClarificationException stop)
        {
            // What was learned before the question is kept even if the user then cancels the
            // clarification.
            await WriteLearnedAsync(turn, ct).ConfigureAwait(false);
            // The turn stays open: the answer lands on the pending question.
            return new AgentTurn.Clarify(stop.Clarification, resolver.Partial);
        }
        catch (TurnMessageException stop)
        {
            await WriteLearnedAsync(turn, ct).ConfigureAwait(false);
            // A message ends the turn. Later answers to its questions are then ignored.
            _turn = null;
            return Finish(turn, new AgentTurn.Message(stop.Kind, stop.Gloss));
        }
    }

    /// <summary>
    /// Adds the turn to the conversation unless it waits on a clarification,
    /// so the turn is remembered even when nothing comes of it.
    /// </summary>
    private AgentTurn Finish(TurnState turn, AgentTurn result)
    {
        // Guarding on Clarify keeps a paused turn out of the context, so it is added once, when it
        // finally ends.
        if (_lastTurn is not null && result is not AgentTurn.Clarify)
            _context.Add(_lastTurn);
        return result;
    }

    private async Task WriteLearnedAsync(TurnState turn, CancellationToken ct)
    {
        // Forgetting goes first: a memory it is about to replace must be
        // gone before anything is remembered — an older fact must not outweigh
        // a newer one (design/12).
        foreach (string what in turn.Forget.Distinct())
            await _brain.ForgetAsync(what, ct).ConfigureAwait(false);
        foreach (LearnedEntry l in turn.Learned)
        {
            // Replacing clears the others for this kind and subject first, and then the new value
            // is remembered alongside.
            if (l.ReplaceOthers)
                await _brain.ReplaceAsync(l.Kind, l.Value, l.Subject, ct).ConfigureAwait(false);
            await _brain.RememberAsync(l.Kind, l.Subject, l.Value, l.Source, l.SaidAs, ct).ConfigureAwait(false);
        }
        turn.Forget.Clear();
        turn.Learned.Clear();
    }

    /// <summary>
    /// Fills compose steps' drafted markers with their own model call, and
    /// hands the steps back as bodies like any other (design/05). One call per
    /// compose step. A step whose body cannot be composed keeps the marker's
    /// points.
    /// </summary>
    private async Task<ResolvedPlan> ComposeAsync(TurnState turn, ResolvedPlan plan, CancellationToken ct)
    {
        if (turn.Composes.Count == 0)
            return plan;

        List<ResolvedStep> steps = plan.Steps.ToList();
        foreach (PendingCompose compose in turn.Composes)
        {
            int index = steps.FindIndex(s => s.N == compose.StepN);
            // A compose whose step is no longer in the plan is skipped.
            if (index < 0)
                continue;

            AssistantHints? hints = HintBuilder.Build(
                _brain, compose.Recipients, compose.AccountId, compose.Language, compose.Tone, compose.Length);
            // The language comes from the recipient hint first, then the step's own language, then
            // the language of the reading.
            string language = hints?.Language ?? compose.Language ?? turn.Reading.Lang;

            AssistantComposeResult? composed = null;
            if (ComposeEnabled)
            {
                try
                {
                    // At most 8 points of at most 300 characters each are sent. A 500-character
                    // point goes as its first 300.
                    composed = await _reader.ComposeAsync(new AssistantComposeRequest(
                        [.. compose.Points.Take(8).Select(p => p.Length > 300 ? p[..300] : p)],
                        compose.Kind,
                        language,
                        hints?.Tone ?? compose.Tone,
                        compose.Length,
                        hints), ct).ConfigureAwait(false);
                }
                catch (Exception) when (!ct.IsCancellationRequested) { }
            }

            ResolvedStep step = steps[index];
            // A slot that does not match its step's argument type leaves the step unchanged.
            steps[index] = step.Args switch
            {
                StepArgs.DraftArgs d when compose.Slot == "body" => step with
                {
                    Args = d with
                    {
                        Body = composed is null
                            ? new DraftBody(string.Join("\n", compose.Points), BodyKind.Points, language)
                            : new DraftBody(composed.Text, BodyKind.Composed, language),
                        Subject = d.Subject ?? composed?.Subject,
                        Language = language,
                        Tone = compose.Tone ?? hints?.Tone ?? d.Tone
                    }
                },
                StepArgs.EventChangeArgs c when compose.Slot == "message" => step with
                {
                    Args = c with { Message = composed?.Text ?? string.Join("\n", compose.Points) }
                },
                _ => step
            };
        }
        return plan with { Steps = steps };
    }

    public AssistantReadRequest CreateReadRequest(AgentRequest request)
        => BuildReadRequest(request, _clock.LocalNow);

    private AssistantReadRequest BuildReadRequest(AgentRequest request, DateTime now)
    {
        AssistantSelection? selection = request.Selection is { } sel
            ? new AssistantSelection(sel.Kind, Math.Max(1, sel.Items.Count),
                sel.Flags.Count == 0 ? null : sel.Flags.ToList())
            : null;
        return new AssistantReadRequest(
            request.Text,
            request.Input == AgentInputKind.Spoken ? AssistantInputKind.Spoken : AssistantInputKind.Typed,
            new AssistantClock(now, _clock.TimeZoneId, _clock.WeekStart, _clock.WorkDayStart, _clock.WorkDayEnd),
            new AssistantLocale(_clock.UiCulture, _clock.ExpectedLanguages.Count == 0 ? null : _clock.ExpectedLanguages.ToList()),
            selection,
            _context.Previous(now));
    }
}
