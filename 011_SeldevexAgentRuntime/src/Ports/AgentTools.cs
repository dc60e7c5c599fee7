using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Seldevex.Agent.Runtime.Ports
{
    #region Read result records

    /// <summary>A contact suggestion with stable IDs for mail ops.</summary>
    public sealed record AgentContact(
        Guid? ContactId,
        string Address,
        string Name,
        bool IsTopCorrespondent,
        Guid? AccountId = null);

    /// <summary>Grouped sender row for category insights.</summary>
    public sealed record AgentSender(string Address, string Name, string Domain, int Count);

    /// <summary>Calendar event projection for the briefing and event search.</summary>
    public sealed record AgentEventSummary(
        Guid Id,
        Guid AccountId,
        Guid CalendarId,
        string Title,
        DateTime Start,
        DateTime End,
        bool AllDay,
        bool IsOrganizer,
        int AttendeeCount,
        bool Recurring);

    /// <summary>Task projection, enough for the briefing.</summary>
    public sealed record AgentTaskSummary(
        Guid Id,
        Guid AccountId,
        Guid ListId,
        string Title,
        DateTime? Due,
        bool Completed,
        bool Important);

    /// <summary>A busy span used by <c>find_free</c>.</summary>
    public sealed record AgentBusyInterval(DateTime Start, DateTime End);

    /// <summary>One revisioned brain blob as the server stores it.</summary>
    public sealed record BrainBlob(byte[] Bytes, string Revision);

    /// <summary>The server's revision moved between the pull and the push.</summary>
    public sealed class BrainSyncConflictException : Exception
    {
        /// <summary>
        /// The message is fixed; the server's revision travels only in CurrentRevision, so callers
        /// that retry must read it from there rather than parse the text.
        /// </summary>
        public BrainSyncConflictException(string currentRevision)
            : base("The server holds a newer brain")
        {
            // Stored as given, with no null or empty check.
            CurrentRevision = currentRevision;
        }

        /// <summary>
        /// Holds the revision the server reported at the failed push, which a caller can pull again
        /// before merging and retrying, as the push was refused because the revision moved after
        /// the pull.
        /// </summary>
        public string CurrentRevision { get; }
    }

    #endregion
}
