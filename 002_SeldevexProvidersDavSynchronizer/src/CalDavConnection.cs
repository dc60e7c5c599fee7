using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.CardDav;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

internal static class CalDavConnection
{
    internal static readonly TimeSpan FailedDiscoveryRetryInterval = TimeSpan.FromMinutes(30);
    private static readonly ILogger Logger = Log.ForContext(typeof(CalDavConnection));

    public static async Task<Uri> ResolveServiceUriAsync(MailAccount account, IAutoDiscoveryService autoDiscoveryService, DavEndpointCache endpoints, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(account);
        ArgumentNullException.ThrowIfNull(endpoints);

        // A configured URL always wins and bypasses the cache, so editing it takes effect
        // immediately.
        var explicitUri = TryGetExplicitServiceUri(account);
        if (explicitUri != null)
            return explicitUri;

        if (TryGetCachedEndpoint(endpoints, account.Id, out var cachedUri, out var isFresh) && isFresh)
            return cachedUri;

        // One semaphore per account keeps concurrent callers from running discovery for the same
        // account in parallel. Semaphores are never removed from the dictionary.
        var gate = endpoints.CalDavDiscoveryLocks.GetOrAdd(account.Id, _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // Checked again after taking the lock because another caller may have finished
            // discovery while this one waited; without it each waiter would repeat the lookup.
            if (TryGetCachedEndpoint(endpoints, account.Id, out cachedUri, out isFresh) && isFresh)
                return cachedUri;

            // Only values containing '@' are tried, server address first; duplicates differing
            // only in case are tried once.
            var discoveryCandidates = new[]
                {
                    account.ServerInformation?.Address,
                    account.Address
                }
                .Where(value => !string.IsNullOrWhiteSpace(value) && value.Contains('@'))
                .Select(value => value!)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            Uri? resolvedUri = null;
            foreach (var emailAddress in discoveryCandidates)
            {
                resolvedUri = await autoDiscoveryService
                    .DiscoverCalDavServiceUriAsync(emailAddress, cancellationToken)
                    .ConfigureAwait(false);

                if (resolvedUri != null)
                    break;
            }

            // A null result is stored too, so the failure is remembered and the retry interval
            // applies.
            endpoints.CalDavEndpoints[account.Id] = new DiscoveredDavEndpoint(resolvedUri, DateTime.UtcNow);

            return resolvedUri;
        }
        finally
        {
            gate.Release();
        }
    }

    public static Uri? TryGetExplicitServiceUri(MailAccount account)
    {
        var configuredUrl = account.ServerInformation?.CalDavServiceUrl;
        if (string.IsNullOrWhiteSpace(configuredUrl))
            return null;

        // An unparseable URL is logged and treated as absent, falling through to cache and
        // discovery rather than failing.
        if (!Uri.TryCreate(configuredUrl, UriKind.Absolute, out var configuredUri))
        {
            Logger.Warning("Configured CalDAV URL is invalid for account {AccountName}: {Url}", account.Name, configuredUrl);
            return null;
        }

        return configuredUri;
    }

    public static string ResolvePassword(MailAccount account)
    {
        return ResolvePassword(account.ServerInformation);
    }

    /// <summary>
    /// Order of preference: CalDAV password, then incoming, then outgoing. Whitespace-only values
    /// are skipped; empty string means none found.
    /// </summary>
    public static string ResolvePassword(CustomServerInformation? server)
    {
        if (!string.IsNullOrWhiteSpace(server?.CalDavPassword))
            return server!.CalDavPassword;

        if (!string.IsNullOrWhiteSpace(server?.IncomingServerPassword))
            return server!.IncomingServerPassword;

        if (!string.IsNullOrWhiteSpace(server?.OutgoingServerPassword))
            return server!.OutgoingServerPassword;

        return string.Empty;
    }

    /// <summary>
    /// Order of preference: CalDAV username, server address, account address, each trimmed.
    /// </summary>
    public static string ResolveUsername(MailAccount account)
    {
        if (!string.IsNullOrWhiteSpace(account.ServerInformation?.CalDavUsername))
            return account.ServerInformation.CalDavUsername.Trim();

        if (!string.IsNullOrWhiteSpace(account.ServerInformation?.Address))
            return account.ServerInformation.Address.Trim();

        if (!string.IsNullOrWhiteSpace(account.Address))
            return account.Address.Trim();

        return string.Empty;
    }

    public static async Task<CalDavConnectionSettings> CreateRequiredSettingsAsync(
        MailAccount account,
        IAutoDiscoveryService autoDiscoveryService,
        DavEndpointCache endpoints,
        CancellationToken cancellationToken,
        IDavOAuthAuthenticationProvider? oauthAuthenticationProvider = null)
    {
        var serviceUri = await ResolveServiceUriAsync(account, autoDiscoveryService, endpoints, cancellationToken)
            .ConfigureAwait(false) ?? throw new InvalidOperationException(
                "Cannot execute CalDAV operation because no CalDAV service URI is configured.");

        // OAuth is tried before basic credentials; when it yields a profile, username and password
        // are not required.
        var bearerSettings = await TryCreateBearerSettingsAsync(account, serviceUri, oauthAuthenticationProvider, cancellationToken)
            .ConfigureAwait(false);

        if (bearerSettings != null)
            return bearerSettings;

        var username = ResolveUsername(account);
        var password = ResolvePassword(account);

        // Reached only without OAuth; an empty username or password fails here before any request
        // is made.
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            throw new InvalidOperationException("Cannot execute CalDAV operation because credentials are missing.");

        return new CalDavConnectionSettings
        {
            ServiceUri = serviceUri,
            Username = username,
            Password = password,
            EndpointTrust = new DavEndpointTrust
            {
                AccountId = account.Id,
                Protocol = MailServerProtocol.CalDav
            }
        };
    }

    public static async Task<CalDavConnectionSettings?> TryCreateBearerSettingsAsync(
        MailAccount account,
        Uri serviceUri,
        IDavOAuthAuthenticationProvider? oauthAuthenticationProvider,
        CancellationToken cancellationToken)
    {
        // Returns null unless a provider is supplied and the incoming method is OAuth2, so the
        // caller falls back to password sign-in.
        if (oauthAuthenticationProvider is null || account.ServerInformation?.IncomingAuthenticationMethod != ImapAuthenticationMethod.OAuth2)
            return null;

        var profile = await oauthAuthenticationProvider.TryCreateForAccountAsync(
                account.Id,
                account.ServerInformation,
                DavServiceKind.CalDav,
                serviceUri,
                cancellationToken)
            .ConfigureAwait(false);

        return profile == null ? null : new CalDavConnectionSettings
        {
            ServiceUri = serviceUri,
            Username = ResolveUsername(account),
            Authentication = profile
        };
    }

    /// <summary>
    /// Serializes operations per calendar across all accounts; the caller must dispose the result
    /// to release the lock. Cancellation while waiting throws without taking it.
    /// </summary>
    public static async Task<IDisposable> LockCalendarAsync(Guid calendarId, CancellationToken cancellationToken)
    {
        var gate = CalendarLocks.GetOrAdd(calendarId, _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new Releaser(gate);
    }

    private static readonly ConcurrentDictionary<Guid, SemaphoreSlim> CalendarLocks = new();

    private static bool TryGetCachedEndpoint(DavEndpointCache endpoints, Guid accountId, out Uri? uri, out bool isFresh)
    {
        uri = null;
        isFresh = false;

        if (!endpoints.CalDavEndpoints.TryGetValue(accountId, out var entry))
            return false;

        uri = entry.ServiceUri;
        // A found URI stays fresh forever; a failed lookup (null URI) counts as fresh for 30
        // minutes, so discovery is not retried on every call. Example: a failure at 10:00 returns
        // null until 10:30, then discovery runs again.
        isFresh = entry.ServiceUri != null || DateTime.UtcNow - entry.AttemptedAtUtc < FailedDiscoveryRetryInterval;
        return true;
    }

    private sealed class Releaser(SemaphoreSlim gate) : IDisposable
    {
        private SemaphoreSlim? _gate = gate;

        public void Dispose()
        {
            // Exchange makes Dispose idempotent: a second call sees null and never releases the
            // semaphore twice, which would let two holders in at once.
            Interlocked.Exchange(ref _gate, null)?.Release();
        }
    }
}
