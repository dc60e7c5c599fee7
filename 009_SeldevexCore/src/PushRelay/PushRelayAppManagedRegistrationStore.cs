/*
 * Keeps one JSON record per account in the configuration service, keyed by account id. Every
 * operation takes the same lock. MarkRenewalDue calls Load and Save while holding it, which works
 * because the lock is reentrant and keeps that read-modify-write whole within this instance. An
 * empty or unreadable value counts as no record.
 */
using System;
using System.Text.Json;
using Serilog;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.PushRelay;

/// <summary>
/// Pre-lease app-managed registration records, persisted through <see cref="IConfigurationService"/>.
///
/// An app-managed registration is created before the relay has leased a key, so its record has to survive an
/// app restart inside that gap.
/// </summary>
public sealed class PushRelayAppManagedRegistrationStore : IPushRelayAppManagedRegistrationStore
{
    private const string KeyPrefix = "PushRelay.AppManaged.";

    private readonly IConfigurationService _configuration;
    private readonly ILogger _logger = Log.ForContext<PushRelayAppManagedRegistrationStore>();
    private readonly object _gate = new();

    public PushRelayAppManagedRegistrationStore(IConfigurationService configuration)
    {
        _configuration = configuration;
    }

    public AppManagedRegistrationRecord? Load(Guid accountId)
    {
        lock (_gate)
        {
            // A missing key yields the empty default, which returns null just like a blank stored
            // value.
            string json = _configuration.Get<string>(Key(accountId), string.Empty);
            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                return JsonSerializer.Deserialize(json, AppManagedRegistrationJsonContext.Default.AppManagedRegistrationRecord);
            }
            catch (JsonException exception)
            {
                // A corrupt stored record is discarded.
                _logger.Warning(
                    "Stored provider registration for account {AccountId} could not be read ({Error}).",
                    accountId,
                    exception.GetType().Name);
                // Removing the value means later loads return null without logging the same
                // warning again.
                _configuration.Remove(Key(accountId));
                return null;
            }
        }
    }

    public void Save(Guid accountId, AppManagedRegistrationRecord record)
    {
        lock (_gate)
        {
            _configuration.Set(Key(accountId), JsonSerializer.Serialize(record, AppManagedRegistrationJsonContext.Default.AppManagedRegistrationRecord));
        }
    }

    public void MarkRenewalDue(Guid accountId)
    {
        lock (_gate)
        {
            AppManagedRegistrationRecord? record = Load(accountId);
            // With no stored record there is nothing to flag, so no record is created.
            if (record is null)
                return;

            record.RenewalDue = true;
            Save(accountId, record);
        }
    }

    public void Forget(Guid accountId)
    {
        lock (_gate)
            _configuration.Remove(Key(accountId));
    }

    /// <summary>
    /// The "D" format writes the Guid as hyphen-separated hex groups, so each key is the prefix
    /// followed by that text.
    /// </summary>
    private static string Key(Guid accountId) => KeyPrefix + accountId.ToString("D");
}
