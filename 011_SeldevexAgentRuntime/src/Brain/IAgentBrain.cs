using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// The private memory. Changed fires when entries change.
/// </summary>
public interface IAgentBrain
{
    IReadOnlyList<BrainEntry> Entries { get; }

    event EventHandler Changed;

    Task LoadAsync(CancellationToken ct);
    Task FlushAsync(CancellationToken ct);

    /// <summary>
    /// Proposals stores both accepted and declined suggestions through this.
    /// </summary>
    Task<BrainEntry> RememberAsync(BrainEntryKind kind, BrainSubject subject, string value, BrainSource source, string? saidAs, CancellationToken ct);
    Task ForgetAsync(string entryId, CancellationToken ct);
    Task ForgetAllAsync(CancellationToken ct);

    /// <summary>
    /// Export and ImportAsync exchange the whole memory as one document.
    /// </summary>
    BrainDocument Export();
    Task ImportAsync(BrainDocument document, CancellationToken ct);
}
