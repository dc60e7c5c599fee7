using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.CardDav;
using Seldevex.Core.Domain.Models.Synchronization;
using Seldevex.Core.Synchronizers.CalDav;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav
{
    /// <summary>
    /// Synchronizes CalDAV VTODO resources into Seldevex's native task table.
    /// </summary>
    public sealed partial class CalDavTaskSynchronizationEngine : ICalDavTaskSynchronizationEngine
    {
        private async Task<(Dictionary<string, AppliedResource> Applied, int Downloaded, bool Incomplete)> DownloadAsync(
            ListContext context, IReadOnlyList<CalDavResource> changed, HashSet<string> deletedKeys,
            CancellationToken cancellationToken)
        {
            var applied = new Dictionary<string, AppliedResource>(StringComparer.Ordinal);
            var downloadedCount = 0;
            var incomplete = false;

            for (var offset = 0; offset < changed.Count; offset += 50)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var batch = changed.Skip(offset).Take(50).ToList();
                var (downloaded, gone) = await DownloadBatchAsync(context, batch, cancellationToken).ConfigureAwait(false);
                foreach (var metadata in batch)
                {
                    var key = CalDavSynchronizationEngine.ResourceKey(metadata.ExactHref);
                    if (gone.Contains(key))
                    {
                        deletedKeys.Add(key);
                        continue;
                    }

                    if (!downloaded.TryGetValue(key, out var resource))
                    {
                        // A listed resource that returns no data is not treated as deleted. The
                        // flag tells the caller that this pass saw only part of the list.
                        incomplete = true;
                        Logger.Warning("CalDAV task resource {Href} was listed but returned no calendar data", metadata.ExactHref);
                        continue;
                    }

                    // The resource is counted even if it holds no master VTODO, so the downloaded
                    // count can be larger than the number of applied entries.
                    downloadedCount++;
                    var todo = TaskIcsBuilder.ParseMasterTodo(resource.IcsContent);
                    if (todo is null)
                    {
                        continue;
                    }

                    // The ETag from the download is preferred, and the ETag from the listing is
                    // used only when the download carries none.
                    var etag = StrongETag(resource.ETag);
                    if (string.IsNullOrEmpty(etag))
                    {
                        etag = StrongETag(metadata.ETag);
                    }

                    // The UID is the key, so when two hrefs hold the same UID the later one in the
                    // batch order wins.
                    applied[todo.Uid] = new AppliedResource(todo, metadata.ExactHref, etag, resource.IcsContent, true);
                }
            }
            return (applied, downloadedCount, incomplete);
        }

        /// <summary>
        /// Tries calendar-multiget first, unless the collection lacks it or the server has already
        /// refused it for this list. A refusal is remembered in context.Flags so later batches skip
        /// the attempt.
        /// </summary>
        private async Task<(Dictionary<string, CalDavResource> Downloaded, HashSet<string> Gone)> DownloadBatchAsync(
            ListContext context, IReadOnlyList<CalDavResource> resources, CancellationToken cancellationToken)
        {
            var downloaded = new Dictionary<string, CalDavResource>(StringComparer.Ordinal);
            var gone = new HashSet<string>(StringComparer.Ordinal);
            if (resources.Count == 0) return (downloaded, gone);

            if (context.Collection.SupportsMultiget && !context.Flags.MultigetRefused)
            {
                try
                {
                    var events = await _client.MultiGetEventsAsync(context.Settings, context.Collection,
                        [.. resources.Select(static resource => resource.ExactHref)], cancellationToken).ConfigureAwait(false);
                    foreach (var resource in events ?? [])
                    {
                        var key = CalDavSynchronizationEngine.ResourceKey(resource.ExactHref);
                        if (resource.IsDeleted)
                        {
                            gone.Add(key);
                        }
                        else if (!string.IsNullOrWhiteSpace(resource.IcsContent))
                        {
                            downloaded[key] = resource;
                        }
                    }
                }
                catch (DavRequestException exception) when (exception.IsUnsupportedRequest)
                {
                    context.Flags.MultigetRefused = true;
                    Logger.Information("CalDAV server refused calendar-multiget for {ListName} ({StatusCode}); using GET",
                        context.List.Title, exception.StatusCode);
                }
            }

            // Anything neither downloaded nor reported gone is fetched singly, covering both a
            // refused multiget and hrefs that a successful multiget left out of its response.
            var remaining = resources.Where(resource => !downloaded.ContainsKey(CalDavSynchronizationEngine.ResourceKey(resource.ExactHref))
                && !gone.Contains(CalDavSynchronizationEngine.ResourceKey(resource.ExactHref)))
                .Select(static resource => resource.ExactHref).ToList();
            if (remaining.Count == 0) return (downloaded, gone);

            // At most 4 GET requests run at once. Nulls returned by the client are dropped, which
            // leaves those hrefs out of both result sets.
            using var throttle = new SemaphoreSlim(4, 4);
            foreach (var resource in (await Task.WhenAll(remaining.Select(async href =>
            {
                await throttle.WaitAsync(cancellationToken).ConfigureAwait(false);
                try { return await _client.DownloadEventAsync(context.Settings, context.Collection, href, cancellationToken).ConfigureAwait(false); }
                finally { throttle.Release(); }
            })).ConfigureAwait(false)).Where(static resource => resource is not null))
            {
                var key = CalDavSynchronizationEngine.ResourceKey(resource!.ExactHref);
                if (resource.IsDeleted) gone.Add(key);
                else if (!string.IsNullOrWhiteSpace(resource.IcsContent)) downloaded[key] = resource;
            }
            return (downloaded, gone);
        }

        private static HashSet<string> ResolveDeletedUids(Dictionary<string, TaskResourceShadow> shadows,
            HashSet<string> deletedKeys, Dictionary<string, AppliedResource> applied)
        {
            var deletedUids = new HashSet<string>(StringComparer.Ordinal);
            foreach (var key in deletedKeys)
            {
                if (shadows.TryGetValue(key, out var shadow))
                {
                    deletedUids.UnionWith(shadow.Items.Select(static item => item.RemoteEventId).Where(static uid => !string.IsNullOrWhiteSpace(uid)!)!);
                }
            }
            foreach (var resource in applied.Values)
            {
                if (shadows.TryGetValue(CalDavSynchronizationEngine.ResourceKey(resource.Href), out var shadow))
                {
                    deletedUids.UnionWith(shadow.Items.Select(static item => item.RemoteEventId)
                        .Where(uid => !string.IsNullOrWhiteSpace(uid) && uid != resource.Todo.Uid)!);
                }
            }
            deletedUids.ExceptWith(applied.Keys);
            return deletedUids;
        }

        /// <summary>
        /// Any stored task or step whose RemoteId is not among the UIDs seen in this pass is added
        /// to deletedUids. A UID counts as seen if it was applied now, or if it lives in the shadow
        /// of a resource that is still listed but unchanged.
        /// </summary>
        private static void AddUidsMissingFromListing(IReadOnlyList<AccountTask> storedTasks,
            Dictionary<string, TaskResourceShadow> shadows, HashSet<string> listedKeys,
            Dictionary<string, AppliedResource> applied, HashSet<string> deletedUids)
        {
            var listedUids = new HashSet<string>(applied.Keys, StringComparer.Ordinal);
            foreach (var key in listedKeys)
            {
                if (shadows.TryGetValue(key, out var shadow))
                {
                    listedUids.UnionWith(shadow.Items.Select(static item => item.RemoteEventId).Where(static uid => !string.IsNullOrWhiteSpace(uid)!)!);
                }
            }

            foreach (var uid in storedTasks.Select(static task => task.RemoteId)
                .Concat(storedTasks.SelectMany(static task => task.Steps ?? new List<AccountTaskStep>()).Select(static step => step.RemoteId))
                .Where(static uid => !string.IsNullOrWhiteSpace(uid))!)
            {
                if (!listedUids.Contains(uid)) deletedUids.Add(uid);
            }
        }

        /// <summary>
        /// Only rows with an absolute http or https href are kept. Rows are grouped by resource
        /// key, since one resource can hold several items.
        /// </summary>
        private async Task<Dictionary<string, TaskResourceShadow>> LoadShadowsAsync(Guid accountId, Guid listId)
        {
            var rows = await _icsFileService.GetCalendarIcsShadowsAsync(accountId, listId).ConfigureAwait(false);
            return (rows ?? [])
                .Where(static row => Uri.TryCreate(row.ExactHref, UriKind.Absolute, out var uri)
                    && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
                .GroupBy(static row => CalDavSynchronizationEngine.ResourceKey(row.ExactHref), StringComparer.Ordinal)
                .ToDictionary(static group => group.Key, static group =>
                {
                    var items = group.ToList();
                    // When the items of one resource disagree on the ETag, the shadow's ETag is
                    // left empty. IsCurrent then never matches, so the resource is downloaded
                    // again.
                    var eTags = items.Select(static item => item.ETag?.Trim() ?? string.Empty).Distinct(StringComparer.Ordinal).ToList();
                    return new TaskResourceShadow(items[0].ExactHref, eTags.Count == 1 ? eTags[0] : string.Empty, items);
                }, StringComparer.Ordinal);
        }

        /// <summary>
        /// An empty or blank remote ETag always counts as stale. The remote ETag is trimmed so it
        /// compares cleanly against the trimmed shadow ETags.
        /// </summary>
        private static bool IsCurrent(Dictionary<string, TaskResourceShadow> shadows, CalDavResource remote) =>
            !string.IsNullOrWhiteSpace(remote.ETag) && shadows.TryGetValue(CalDavSynchronizationEngine.ResourceKey(remote.ExactHref), out var shadow)
            && string.Equals(shadow.ETag, remote.ETag.Trim(), StringComparison.Ordinal);

        /// <summary>
        /// Only a 403 is terminal, and every other error is marked transient so it can be retried.
        /// A FormatException is filed as a conflict.
        /// </summary>
        private static SynchronizationIssue Classify(Exception exception, AccountTaskList list)
        {
            var category = exception switch
            {
                DavRequestException { StatusCode: 403 } => SynchronizerErrorCategory.PermissionDenied,
                DavRequestException { StatusCode: 429 } => SynchronizerErrorCategory.RateLimited,
                DavRequestException { StatusCode: >= 500 } => SynchronizerErrorCategory.TransientServer,
                DavRequestException => SynchronizerErrorCategory.Unknown,
                HttpRequestException => SynchronizerErrorCategory.Network,
                FormatException => SynchronizerErrorCategory.Conflict,
                _ => SynchronizerErrorCategory.Unknown
            };

            return SynchronizationIssue.FromException(exception, "CalDavTaskSynchronization",
                exception is DavRequestException { StatusCode: 403 } ? SynchronizerErrorSeverity.Terminal : SynchronizerErrorSeverity.Transient,
                category, list.Title) ?? new SynchronizationIssue { Message = exception.Message };
        }
    }
}
