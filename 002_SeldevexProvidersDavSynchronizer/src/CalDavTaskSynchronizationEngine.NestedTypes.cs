using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Requests.Tasks;
using Seldevex.Core.Synchronizers.CalDav;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

public sealed partial class CalDavTaskSynchronizationEngine : ICalDavTaskSynchronizationEngine
{
    private sealed record AppliedResource(
        CalDavTodo Todo,
        string Href,
        string ETag,
        string IcsContent,
        bool IsDownloaded);

    /// <summary>
    /// Per-list sync flags persisted as a <c>;</c> separated token string. A recorded server
    /// refusal carries the UTC day it was observed and expires after <see cref="RefusalLifetime"/>.
    /// </summary>
    private sealed class ListSyncFlags
    {
        private const string ReportToken = "report";
        private const string NoSyncCollection = "no-sync-collection";
        private const string NoMultiget = "no-multiget";
        private const string RefusedPrefix = "refused=";
        private const string DayFormat = "yyyyMMdd";

        private static readonly TimeSpan RefusalLifetime = TimeSpan.FromDays(7);

        private bool _syncCollectionRefused;
        private bool _multigetRefused;
        private DateTime? _refusedOnUtc;

        public bool TokenFromReport { get; set; }

        public bool SyncCollectionRefused
        {
            get => _syncCollectionRefused;
            set
            {
                _syncCollectionRefused = value;
                // Setting either refusal to true restamps the shared day for both, so one new
                // refusal extends the lifetime of an older one. Setting false leaves the day as
                // is.
                if (value) _refusedOnUtc = DateTime.UtcNow.Date;
            }
        }

        public bool MultigetRefused
        {
            get => _multigetRefused;
            set
            {
                _multigetRefused = value;
                if (value) _refusedOnUtc = DateTime.UtcNow.Date;
            }
        }

        public static ListSyncFlags Parse(string value)
        {
            // Tokens are trimmed, blanks dropped and duplicates merged case-insensitively, so a
            // null or empty string gives all flags false and no day.
            var words = new HashSet<string>((value ?? string.Empty).Split(';',
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.OrdinalIgnoreCase);
            var refusedToken = words.FirstOrDefault(word => word.StartsWith(RefusedPrefix, StringComparison.OrdinalIgnoreCase));
            // The day is read as UTC midnight, matching the UtcNow.Date stamp the setters store.
            DateTime? refusedOn = refusedToken is not null
                && DateTime.TryParseExact(refusedToken[RefusedPrefix.Length..], DayFormat,
                    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out var parsed)
                ? parsed
                : null;
            // A refusal counts only while its recorded day is under 7 days old; a missing or
            // unparsable day drops both refusal flags, so they are tried again. Example:
            // refused=20240101 read at any time on 8 January gives 7 days or more and lapses.
            bool refusalLive = refusedOn is not null && DateTime.UtcNow - refusedOn < RefusalLifetime;
            // Backing fields are set directly so that reading stored flags keeps the stored day
            // instead of restamping it with today.
            return new ListSyncFlags
            {
                TokenFromReport = words.Contains(ReportToken),
                _syncCollectionRefused = refusalLive && words.Contains(NoSyncCollection),
                _multigetRefused = refusalLive && words.Contains(NoMultiget),
                _refusedOnUtc = refusalLive ? refusedOn : null
            };
        }

        public override string ToString()
        {
            var tokens = new List<string>(4);
            if (TokenFromReport) tokens.Add(ReportToken);
            if (SyncCollectionRefused) tokens.Add(NoSyncCollection);
            if (MultigetRefused) tokens.Add(NoMultiget);
            // The day is written only while some refusal is set, so a cleared flag string carries
            // no stale date.
            if ((SyncCollectionRefused || MultigetRefused)
                && _refusedOnUtc is { } refusedOn)
                tokens.Add(RefusedPrefix + refusedOn.ToString(DayFormat, CultureInfo.InvariantCulture));
            return string.Join(';', tokens);
        }
    }

    private sealed record HierarchyPlan(
        List<AccountTask> Tasks,
        List<string> DeletedTaskRemoteIds,
        List<string> DeletedStepRemoteIds,
        List<string> AuthoritativeParentRemoteIds);

    private sealed record RequestContext(
        MailAccount Account,
        CalDavConnectionSettings Settings,
        TaskActionRequest Request);

    private sealed record WrittenResource(string Href, string ETag, string IcsContent);

    private sealed class CompositeLock : IDisposable
    {
        private IDisposable first;
        private IDisposable second;

        public CompositeLock(IDisposable first, IDisposable second)
        {
            this.first = first;
            this.second = second;
        }

        /// <summary>
        /// Released in reverse order of acquisition: the second lock before the first.
        /// </summary>
        public void Dispose()
        {
            second.Dispose();
            first.Dispose();
        }
    }
}
