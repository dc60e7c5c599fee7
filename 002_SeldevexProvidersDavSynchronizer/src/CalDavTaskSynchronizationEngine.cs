using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Serilog;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Misc;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.CardDav;
using Seldevex.Core.Domain.Models.Synchronization;
using Seldevex.Core.Domain.Models.Tasks;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

/// <summary>
/// Synchronizes VTODO resources through CalDAV collections, not through an account folder tree.
/// </summary>
public sealed partial class CalDavTaskSynchronizationEngine : ICalDavTaskSynchronizationEngine
{
    private readonly ICalDavClient _client;
    private readonly ITaskService _taskService;
    private readonly ICalendarIcsFileService _icsFileService;
    private readonly IAutoDiscoveryService _autoDiscoveryService;
    private readonly ICalDavStateStore _stateStore;
    private readonly IDavOAuthAuthenticationProvider? _oauthAuthenticationProvider;
    private readonly DavEndpointCache _davEndpoints;
    private readonly global::Seldevex.Services.Interfaces.IMailProviderRegistry _providers;
    private const int ConcurrentDownloads = 4;
    private const int MaximumSyncPages = 100;
    private static readonly ILogger Logger = Log.ForContext<CalDavTaskSynchronizationEngine>();

    public CalDavTaskSynchronizationEngine(
        ICalDavClient client,
        ITaskService taskService,
        ICalendarIcsFileService icsFileService,
        IAutoDiscoveryService autoDiscoveryService,
        ICalDavStateStore stateStore,
        DavEndpointCache davEndpoints,
        global::Seldevex.Services.Interfaces.IMailProviderRegistry providers,
        IDavOAuthAuthenticationProvider? oauthAuthenticationProvider = null)
    {
        _davEndpoints = davEndpoints ?? throw new ArgumentNullException(nameof(davEndpoints));
        _providers = providers ?? throw new ArgumentNullException(nameof(providers));
        _oauthAuthenticationProvider = oauthAuthenticationProvider;
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _taskService = taskService ?? throw new ArgumentNullException(nameof(taskService));
        _icsFileService = icsFileService ?? throw new ArgumentNullException(nameof(icsFileService));
        _autoDiscoveryService = autoDiscoveryService ?? throw new ArgumentNullException(nameof(autoDiscoveryService));
        _stateStore = stateStore ?? throw new ArgumentNullException(nameof(stateStore));
    }

    /// <inheritdoc />
    public async Task<TaskSynchronizationResult> SynchronizeAsync(
        MailAccount account,
        TaskSynchronizationOptions options,
        CancellationToken cancellationToken = default)
    {
        Guard.IsNotNull(account, nameof(account));
        Guard.IsNotNull(options, nameof(options));

        // Sync needs protocol-based tasks, a provider with DAV support, granted task access and
        // server information. Any missing piece returns an empty result without touching the
        // server.
        if (!IsTaskSourceAvailable(account))
        {
            Logger.Information("Skipping task sync for {AccountName}: the integration source is disabled.", account.Name);
            return new TaskSynchronizationResult { AccountId = account.Id };
        }

        CalDavConnectionSettings? settings = await CreateSettingsAsync(account, cancellationToken).ConfigureAwait(false);
        if (settings == null)
            return new TaskSynchronizationResult { AccountId = account.Id };

        IReadOnlyList<CalDavCalendar> collections = await RefreshCollectionsAsync(account.Id, settings, cancellationToken)
            .ConfigureAwait(false);
        List<AccountTaskList> lists = await SynchronizeTopologyAsync(account, collections).ConfigureAwait(false);

        int downloadedEvents = 0;
        int deletedEvents = 0;

        foreach (AccountTaskList list in lists)
        {
            CalDavCalendar? collection = collections.FirstOrDefault(candidate =>
                string.Equals(candidate.RemoteCalendarId, list.RemoteId, StringComparison.Ordinal));

            // Lists with a local pending mutation are left alone so that server data cannot
            // overwrite an edit not yet pushed. Lists whose collection vanished are skipped too,
            // because topology sync has already reconciled them.
            if (collection == null || list.PendingMutation != TaskPendingMutation.None)
                continue;

            try
            {
                ListOutcome outcome = await SynchronizeListAsync(account, settings, list, collection,
                    options.Type, cancellationToken).ConfigureAwait(false);

                downloadedEvents += outcome.Downloaded;
                deletedEvents += outcome.Deleted;
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the whole run. Any other failure is logged and only skips that
                // list, so the remaining lists still sync.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "CalDAV task sync failed for {ListName}.", list.Title);
            }
        }

        return new TaskSynchronizationResult
        {
            AccountId = account.Id,
            DownloadedEvents = downloadedEvents,
            DeletedEvents = deletedEvents
        };
    }

    private bool IsTaskSourceAvailable(MailAccount account) =>
        account.TaskIntegrationSource == AccountIntegrationSource.ProtocolBased &&
        _providers.GetTraits(account.ProviderType).SupportsDavIntegration &&
        account.IsTaskAccessGranted &&
        account.ServerInformation != null;

    private async Task<CalDavConnectionSettings?> CreateSettingsAsync(MailAccount account, CancellationToken cancellationToken)
    {
        Uri? serviceUri = await CalDavConnection.ResolveServiceUriAsync(account, _autoDiscoveryService, _davEndpoints, cancellationToken).ConfigureAwait(false);
        if (serviceUri == null)
        {
            Logger.Information("Skipping task sync for {AccountName}: CalDAV endpoint is not configured.", account.Name);
            return null;
        }

        // Bearer (OAuth) settings take precedence. Password credentials are only the fallback when
        // no token settings can be built.
        CalDavConnectionSettings oauth = await CalDavConnection.TryCreateBearerSettingsAsync(account, serviceUri, _oauthAuthenticationProvider, cancellationToken).ConfigureAwait(false);
        if (oauth != null)
            return oauth;

        string password = CalDavConnection.ResolvePassword(account);
        if (string.IsNullOrWhiteSpace(password))
        {
            Logger.Warning("Skipping task sync for {AccountName}: empty credentials.", account.Name);
            return null;
        }

        string username = CalDavConnection.ResolveUsername(account);
        if (string.IsNullOrWhiteSpace(username))
        {
            Logger.Warning("Skipping task sync for {AccountName}: account email address is empty for CalDAV credentials.", account.Name);
            return null;
        }

        return new CalDavConnectionSettings
        {
            ServiceUri = serviceUri,
            Username = username,
            Password = password,
            EndpointTrust = new DavEndpointTrust { AccountId = account.Id, Protocol = MailServerProtocol.CalDav }
        };
    }

    /// <summary>
    /// Uses the persisted discovery while it is still current and rediscovers otherwise.
    /// </summary>
    private async Task<IReadOnlyList<CalDavCalendar>> RefreshCollectionsAsync(
        Guid accountId,
        CalDavConnectionSettings settings,
        CancellationToken cancellationToken)
    {
        CalDavAccountState state = await _stateStore.GetAsync(accountId, cancellationToken).ConfigureAwait(false);
        IReadOnlyList<CalDavCalendar>? collections = null;

        // Cached calendar homes are reused only within the discovery lifetime. An empty result is
        // treated like a miss and forces rediscovery.
        if (state.HasDiscovery && state.DiscoveredAtUtc > DateTime.UtcNow - CalDavSynchronizationEngine.DiscoveryLifetime)
        {
            try
            {
                collections = await _client.ListCalendarsAsync(settings, state.CalendarHomeHrefs, cancellationToken)
                    .ConfigureAwait(false);
                if (collections == null || collections.Count == 0)
                    collections = null;
            }
            catch (DavRequestException exception) when (exception.StatusCode is > 0 and < 500 and not 401 and not 429)
            {
                Logger.Information("CalDAV calendar home no longer answers ({StatusCode}); rediscovering", exception.StatusCode);
            }
        }

        if (collections == null)
        {
            CalDavAccountDiscovery discovery = await DiscoverAsync(accountId, settings, cancellationToken).ConfigureAwait(false);
            collections = discovery.Calendars ?? Array.Empty<CalDavCalendar>();
        }

        return collections;
    }

    private async Task<CalDavAccountDiscovery> DiscoverAsync(
        Guid accountId,
        CalDavConnectionSettings settings,
        CancellationToken cancellationToken)
    {
        CalDavAccountDiscovery discovery = await _client.DiscoverAccountAsync(settings, cancellationToken)
                             .ConfigureAwait(false)
                         ?? throw new InvalidOperationException(Translator.DavError_InvalidResponse);

        try
        {
            await _stateStore.UpdateAsync(accountId, state =>
            {
                state.PrincipalHref = discovery.PrincipalHref ?? string.Empty;
                state.CalendarHomeHrefs = discovery.CalendarHomeHrefs?.ToList() ?? new List<string>();
                state.CalendarUserAddresses = discovery.CalendarUserAddresses?.ToList() ?? new List<string>();
                state.ScheduleInboxHref = discovery.ScheduleInboxHref ?? string.Empty;
                state.ScheduleOutboxHref = discovery.ScheduleOutboxHref ?? string.Empty;
                state.DavCapabilities = discovery.DavCapabilities?.ToList() ?? new List<string>();
                state.DefaultAlarmVEventDateTime = discovery.DefaultAlarmVEventDateTime ?? string.Empty;
                state.DefaultAlarmVEventDate = discovery.DefaultAlarmVEventDate ?? string.Empty;
                state.Calendars = (discovery.Calendars ?? Array.Empty<CalDavCalendar>()).Select(calendar => new CalDavCalendarState
                {
                    RemoteCalendarId = calendar.RemoteCalendarId,
                    DefaultAlarmVEventDateTime = calendar.DefaultAlarmVEventDateTime,
                    DefaultAlarmVEventDate = calendar.DefaultAlarmVEventDate,
                    MaxResourceSize = calendar.MaxResourceSize,
                    MaxAttendeesPerInstance = calendar.MaxAttendeesPerInstance,
                    QuotaAvailableBytes = calendar.QuotaAvailableBytes,
                    QuotaUsedBytes = calendar.QuotaUsedBytes
                }).ToList();
                state.DiscoveredAtUtc = DateTime.UtcNow;
            }, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Warning(ex, "Could not save the CalDAV discovery of account {AccountId}", accountId);
        }

        return discovery;
    }

    private async Task<List<AccountTaskList>> SynchronizeTopologyAsync(
        MailAccount account,
        IReadOnlyList<CalDavCalendar> collections)
    {
        List<AccountTaskList> existingLists = await _taskService.GetTaskListsAsync().ConfigureAwait(false)
                                              ?? new List<AccountTaskList>();
        List<AccountTaskList> before = existingLists
            .Where(list => list.MailAccountId == account.Id && list.SourceKind == TaskSourceKind.CalDav)
            .ToList();
        // The palette is drawn from every stored list, not only this account's lists, so new
        // colours stay distinct across accounts.
        List<string> palette = existingLists
            .Select(list => list.ColorHex)
            .Where(color => !string.IsNullOrWhiteSpace(color))
            .ToList();

        List<AccountTaskList> topology = new();
        foreach (CalDavCalendar collection in collections)
        {
            AccountTaskList? existing = before.FirstOrDefault(list =>
                string.Equals(list.RemoteId, collection.RemoteCalendarId, StringComparison.Ordinal));

            // Colour precedence is the server colour, then the existing local colour, then a new
            // palette colour. Each new colour is added to the palette so that later lists in this
            // pass get distinct colours.
            string? colorHex = !string.IsNullOrWhiteSpace(collection.BackgroundColorHex)
                ? collection.BackgroundColorHex
                : existing?.ColorHex;

            if (string.IsNullOrWhiteSpace(colorHex))
            {
                colorHex = ColorPalette.GetDistinctColor(palette);
                palette.Add(colorHex);
            }

            topology.Add(new AccountTaskList
            {
                MailAccountId = account.Id,
                SourceKind = TaskSourceKind.CalDav,
                RemoteId = collection.RemoteCalendarId,
                Title = !string.IsNullOrWhiteSpace(collection.Name) ? collection.Name : existing?.Title ?? collection.RemoteCalendarId,
                ColorHex = colorHex,
                IsReadOnly = collection.IsReadOnly,
                HoldsCalendarEvents = collection.SupportsEvents,
                RemoteVersion = collection.CTag
            });
        }

        await _taskService.ApplyTaskTopologyDeltaAsync(new TaskTopologyDelta
        {
            MailAccountId = account.Id,
            SourceKind = TaskSourceKind.CalDav,
            Lists = topology,
            ReconcileLists = true
        }).ConfigureAwait(false);

        HashSet<string> activeIds = new(
            collections.Select(collection => collection.RemoteCalendarId),
            StringComparer.Ordinal);
        // Local ics files are removed for lists whose collection no longer exists. Lists with
        // pending local changes or no remote id are kept.
        foreach (AccountTaskList removed in before.Where(list =>
                     !string.IsNullOrWhiteSpace(list.RemoteId) &&
                     !activeIds.Contains(list.RemoteId) &&
                     list.PendingMutation == TaskPendingMutation.None))
        {
            await _icsFileService.DeleteCalendarIcsForCalendarAsync(account.Id, removed.Id).ConfigureAwait(false);
        }

        // Propagate collection-level colour changes made on the server.
        foreach (AccountTaskList existing in before.Where(list => list.PendingMutation == TaskPendingMutation.None))
        {
            CalDavCalendar? collection = collections.FirstOrDefault(item =>
                string.Equals(item.RemoteCalendarId, existing.RemoteId, StringComparison.Ordinal));

            if (collection != null &&
                !string.IsNullOrWhiteSpace(collection.BackgroundColorHex) &&
                !string.Equals(collection.BackgroundColorHex, existing.ColorHex, StringComparison.OrdinalIgnoreCase))
            {
                await _taskService.ApplyRemoteTaskListMetadataAsync(
                    existing.Id,
                    existing.GroupId,
                    collection.BackgroundColorHex).ConfigureAwait(false);
            }
        }

        // The lists are re-read after reconciliation so callers get stored ids and current pending
        // states, not the in-memory topology objects.
        return (await _taskService.GetTaskListsAsync(account.Id).ConfigureAwait(false) ?? new List<AccountTaskList>())
            .Where(list => list.SourceKind == TaskSourceKind.CalDav && !string.IsNullOrWhiteSpace(list.RemoteId))
            .ToList();
    }

    private async Task<ListOutcome> SynchronizeListAsync(
        MailAccount account,
        CalDavConnectionSettings settings,
        AccountTaskList list,
        CalDavCalendar collection,
        TaskSynchronizationType synchronizationType,
        CancellationToken cancellationToken)
    {
        string serverToken = CalDavSynchronizationEngine.BuildServerToken(collection);
        bool isInitialSync = string.IsNullOrWhiteSpace(list.ListDeltaLink) && string.IsNullOrWhiteSpace(list.TaskDeltaLink);
        // Full and Incremental requests always go to the server, even when the CTag matches. Only
        // other sync types may take the unchanged-collection shortcut below.
        bool shouldConsiderFolderUnchanged = synchronizationType is TaskSynchronizationType.Full or TaskSynchronizationType.Incremental;

        // CTag is the CalDAV sync-for-free contract: an unchanged collection token
        // requires no calendar-query and no calendar-multiget request.
        if (!isInitialSync &&
            !shouldConsiderFolderUnchanged &&
            !string.IsNullOrEmpty(serverToken) &&
            string.Equals(serverToken, list.ListDeltaLink, StringComparison.Ordinal))
        {
            Logger.Debug("CalDAV task list {ListName} is unchanged", list.Title);
            return default;
        }

        using IDisposable listLock = await CalDavConnection.LockCalendarAsync(list.Id, cancellationToken).ConfigureAwait(false);

        ListSyncFlags flags = ListSyncFlags.Parse(list.DeltaLink);
        ListContext context = new(account, settings, list, collection, flags);
        Dictionary<string, TaskResourceShadow> shadows = await LoadShadowsAsync(account.Id, list.Id).ConfigureAwait(false);

        List<CalDavResource> changed = new();
        HashSet<string> deletedKeys = new(StringComparer.Ordinal);
        HashSet<string> listedKeys = new(StringComparer.Ordinal);

        // An initial or Full sync lists every resource instead of asking for a sync-collection
        // delta. A null delta also covers servers that give no usable report, and it falls through
        // to the full listing.
        SyncCollectionDelta? delta = isInitialSync || synchronizationType == TaskSynchronizationType.Full
            ? null
            : await TryPullSyncCollectionDeltaAsync(context, cancellationToken).ConfigureAwait(false);
        string nextSyncToken;
        bool isFullListing;

        if (delta != null)
        {
            foreach (CalDavResource resource in delta.Changes)
            {
                if (resource.IsDeleted)
                    deletedKeys.Add(CalDavSynchronizationEngine.ResourceKey(resource.ExactHref));
                else if (!IsCurrent(shadows, resource))
                    changed.Add(resource);
            }

            nextSyncToken = delta.NextSyncToken;
            // Records whether the stored token came from a sync-collection report or from the
            // collection property. The flags are persisted with the checkpoint.
            flags.TokenFromReport = true;
            isFullListing = false;
            Logger.Information("CalDAV task delta for {ListName}: {Changed} changed, {Deleted} deleted",
                list.Title, changed.Count, deletedKeys.Count);
        }
        else
        {
            IReadOnlyList<CalDavResource> listed = await _client.ListTaskResourcesAsync(settings, collection, cancellationToken)
                .ConfigureAwait(false) ?? Array.Empty<CalDavResource>();

            foreach (CalDavResource resource in listed)
                listedKeys.Add(CalDavSynchronizationEngine.ResourceKey(resource.ExactHref));

            // Tombstone-less fallback: anything we mirrored that is absent now is gone.
            foreach (string key in shadows.Keys.Where(key => !listedKeys.Contains(key)))
                deletedKeys.Add(key);

            changed.AddRange(listed.Where(resource => !IsCurrent(shadows, resource)));
            nextSyncToken = collection.SyncToken ?? string.Empty;
            flags.TokenFromReport = false;
            isFullListing = true;

            Logger.Information("CalDAV task listing for {ListName}: {Listed} resources, {Changed} to download, {Deleted} to remove",
                list.Title, listed.Count, changed.Count, deletedKeys.Count);
        }

        (Dictionary<string, AppliedResource> applied, int downloadedCount, bool incomplete) = await DownloadAsync(
            context, changed, deletedKeys, cancellationToken).ConfigureAwait(false);

        List<AccountTask> existingTasks = await _taskService.GetTasksAsync(account.Id, list.Id).ConfigureAwait(false)
                                          ?? new List<AccountTask>();
        HashSet<string> deletedUids = ResolveDeletedUids(shadows, deletedKeys, applied);

        // Tasks missing from a full listing are treated as deleted only when the listing and all
        // downloads finished. After a partial download, a task that failed would otherwise look
        // absent and be removed locally.
        if (isFullListing && !incomplete)
            AddUidsMissingFromListing(existingTasks, shadows, listedKeys, applied, deletedUids);

        HierarchyPlan plan = await BuildHierarchyAsync(account.Id, list, existingTasks, shadows, applied, deletedUids).ConfigureAwait(false);

        // Some changed resources failed to download, so the previous task token is written back.
        // The next pass then asks again from the same point and retries them; committing the new
        // token would skip them for good.
        if (incomplete)
        {
            // Failed resources must be retried even when every RFC 6578 token is unchanged.
            nextSyncToken = list.TaskDeltaLink ?? string.Empty;
        }

        await _taskService.ApplyTaskHierarchyDeltaAsync(new TaskHierarchyDelta
        {
            TaskListId = list.Id,
            Tasks = plan.Tasks,
            DeletedTaskRemoteIds = plan.DeletedTaskRemoteIds,
            DeletedStepRemoteIds = plan.DeletedStepRemoteIds,
            AuthoritativeStepParentRemoteIds = plan.AuthoritativeParentRemoteIds,
            TaskDeltaLink = nextSyncToken ?? string.Empty
        }).ConfigureAwait(false);

        await UpdateShadowsAsync(account.Id, list.Id, shadows, applied, deletedKeys, deletedUids).ConfigureAwait(false);
        // The collection token (CTag) is only committed when every resource was applied. A null
        // leaves the stored value alone, so the unchanged-collection shortcut cannot hide
        // resources that failed this time.
        await CommitCheckpointsAsync(list, incomplete ? null : serverToken, flags).ConfigureAwait(false);

        return new ListOutcome(
            downloadedCount,
            applied.Count(pair => pair.Value.IsDownloaded),
            plan.DeletedTaskRemoteIds.Count + plan.DeletedStepRemoteIds.Count);
    }

    private async Task CommitCheckpointsAsync(AccountTaskList list, string? serverToken, ListSyncFlags flags)
    {
        if (serverToken != null)
            await _taskService.CommitTaskListDeltaLinkAsync(list.Id, serverToken).ConfigureAwait(false);

        string flagsText = flags.ToString();
        // Flags are only written when their text changed, and only if the list has no pending
        // mutation. This avoids an upsert that would clobber a local edit.
        if (string.Equals(flagsText, list.DeltaLink ?? string.Empty, StringComparison.Ordinal))
            return;

        AccountTaskList? current = await _taskService.GetTaskListAsync(list.Id).ConfigureAwait(false);
        if (current == null || current.PendingMutation != TaskPendingMutation.None)
            return;

        current.DeltaLink = flagsText;
        await _taskService.UpsertRemoteTaskListAsync(current).ConfigureAwait(false);
    }
}
