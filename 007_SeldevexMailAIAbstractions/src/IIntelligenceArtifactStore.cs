namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// All operations are scoped to one mailbox; InitializeAsync prepares storage before the other
/// calls are used.
/// </summary>
public interface IIntelligenceArtifactStore
{
    Task InitializeAsync(CancellationToken cancellationToken = default);

    Task<IntelligenceMailboxState> GetStateAsync(
        IntelligenceMailboxScope scope,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the headline language to use for the mailbox, which may differ from the requested
    /// one.
    /// </summary>
    Task<string> EnsureHeadlineLanguageAsync(
        IntelligenceMailboxScope scope,
        string requestedLanguage,
        CancellationToken cancellationToken = default);

    Task SetHeadlineLanguageAsync(
        IntelligenceMailboxScope scope,
        string language,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lookups are filtered by both message ids and capability ids; only artifacts matching both
    /// sets come back.
    /// </summary>
    Task<IReadOnlyList<IntelligenceArtifact>> GetCurrentAsync(
        IntelligenceMailboxScope scope,
        IReadOnlyCollection<string> remoteMessageIds,
        IReadOnlyCollection<string> capabilityIds,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Upsert returns the updated mailbox state so callers can track the new revision.
    /// </summary>
    Task<IntelligenceMailboxState> UpsertAsync(
        IntelligenceMailboxScope scope,
        IReadOnlyList<IntelligenceArtifact> artifacts,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Pages cover revisions after afterRevision up to throughRevision; a caller resumes by passing
    /// the last revision it read.
    /// </summary>
    Task<IntelligenceArtifactPage> ReadPageAsync(
        IntelligenceMailboxScope scope,
        long afterRevision,
        long throughRevision,
        int pageSize,
        CancellationToken cancellationToken = default);

    Task DeleteMailboxAsync(
        IntelligenceMailboxScope scope,
        CancellationToken cancellationToken = default);
}
