using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Ports;

namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// What the agent suggested on its own — bounded, quiet. The cap is three, and saying no silences the same suggestion
/// for good.
/// </summary>
public sealed class Proposals
{
    /// <summary>
    /// Most suggestions held at once. Adding a fourth drops the oldest, so the newest three are
    /// kept.
    /// </summary>
    public const int MaxPending = 3;

    private readonly AgentBrain _brain;
    private readonly List<BrainProposal> _pending = new();

    public Proposals(AgentBrain brain) => _brain = brain;

    public IReadOnlyList<BrainProposal> Pending
    {
        get { lock (_pending) return _pending.ToList(); }
    }

    public void Queue(BrainProposal proposal)
    {
        // A suggestion the user once declined is never queued again.
        if (_brain.IsDeclined(proposal.Signature)) return;
        var subjectKey = proposal.Subject.Key;
        // This skips a suggestion the brain already holds, meaning the same kind and value for the
        // same subject key.
        if (_brain.Find(proposal.Kind, proposal.Value).Any(e => e.Subject.Key == subjectKey)) return;

        lock (_pending)
        {
            // A duplicate signature is ignored, so the same suggestion is never queued twice.
            if (_pending.Any(p => p.Signature == proposal.Signature)) return;
            _pending.Add(proposal);
            while (_pending.Count > MaxPending) _pending.RemoveAt(0);
        }
    }

    public void Clear()
    {
        lock (_pending) _pending.Clear();
    }

    /// <summary>
    /// Shows what is pending and records what was chosen.
    /// </summary>
    public async Task ShowAsync(IAgentPrompter? prompter, CancellationToken ct)
    {
        List<BrainProposal> batch;
        // The batch is taken and the queue emptied under one lock, so suggestions queued while
        // prompting wait for the next call.
        lock (_pending)
        {
            batch = _pending.ToList();
            _pending.Clear();
        }

        // Without a prompter the taken batch is dropped, not put back.
        if (prompter == null) return;

        foreach (var proposal in batch)
        {
            bool yes;
            // Cancelling stops the loop, and the rest of the batch is lost unanswered.
            try { yes = await prompter.ProposeAsync(proposal, ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }

            await AnswerAsync(proposal, yes, ct).ConfigureAwait(false);
        }
    }

    public async Task AnswerAsync(BrainProposal proposal, bool yes, CancellationToken ct)
    {
        // An answered proposal is no longer pending, so it is not shown again.
        lock (_pending) _pending.RemoveAll(p => p.Signature == proposal.Signature);
        if (yes)
        {
            await _brain.RememberAsync(proposal.Kind, proposal.Subject, proposal.Value, BrainSource.Proposal, proposal.SaidAs, ct).ConfigureAwait(false);
        }
        else
        {
            // A no is stored as a Declined entry under the signature, which Queue checks on later
            // calls.
            await _brain.RememberAsync(BrainEntryKind.Declined, BrainSubject.Words(proposal.Signature), proposal.Signature, BrainSource.Pick, null, ct).ConfigureAwait(false);
        }
    }
}
