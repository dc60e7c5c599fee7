using System;
using Foundation;
using Security;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Platform.Apple.Security;

public sealed partial class AppleKeychainException : Exception
{
    public AppleKeychainFailure Failure { get; }
    public int Status { get; }
}

/// <summary>
/// Generic-password store whose service names are scoped by the application identity.
/// </summary>
public sealed class AppleKeychainStore : ISecureItemStore
{
    public AppleKeychainStore(AppleApplicationIdentity identity)
    {
        ArgumentNullException.ThrowIfNull(identity);
        ApplicationIdentity = identity.Value;
    }

    public string ApplicationIdentity { get; }

    /// <summary>
    /// For scope "accounts" this gives "&lt;identity&gt;.v1.accounts"; changing the format makes
    /// items written under the old names unreachable.
    /// </summary>
    public string Service(string scope) => $"{ApplicationIdentity}.v1.{scope}";

    /// <summary>
    /// A null account leaves the account attribute out, so the query matches every item under the
    /// service.
    /// </summary>
    private SecRecord Query(string scope, string? account)
    {
        var query = new SecRecord(SecKind.GenericPassword)
        {
            Service = Service(scope),
            UseDataProtectionKeychain = true
        };
        if (account is not null)
        {
            query.Account = account;
        }
        return query;
    }

    public byte[]? Read(string scope, string account)
    {
        using var record = Query(scope, account);
        // ItemNotFound is a normal miss and returns null; every other non-success status throws
        // through Check.
        var data = SecKeyChain.QueryAsData(record, false, out var status);
        try
        {
            if (status == SecStatusCode.ItemNotFound)
            {
                return null;
            }
            Check(status);
            return data?.ToArray()
                ?? throw new InvalidOperationException("Keychain returned no credential data.");
        }
        finally
        {
            data?.Dispose();
        }
    }

    public void Write(
        string scope,
        string account,
        byte[] bytes,
        SecureItemAccess access = SecureItemAccess.Default)
    {
        // Default leaves accessibility unset, so an update keeps the existing item's setting and
        // an add takes the system default.
        var accessible = access switch
        {
            SecureItemAccess.Default => (SecAccessible?)null,
            SecureItemAccess.WhenUnlocked => SecAccessible.WhenUnlockedThisDeviceOnly,
            _ => throw new ArgumentOutOfRangeException(nameof(access)),
        };
        WriteCore(scope, account, bytes, accessible);
    }

    private void WriteCore(string scope, string account, byte[] bytes, SecAccessible? accessible)
    {
        ArgumentNullException.ThrowIfNull(bytes);
        using var record = Query(scope, account);
        using var value = NSData.FromArray(bytes);
        using var changes = new SecRecord { ValueData = value };
        if (accessible is { } availability)
        {
            changes.Accessible = availability;
        }
        // Update first, then add on ItemNotFound, so a single write both creates and replaces the
        // item.
        var status = SecKeyChain.Update(record, changes);
        if (status == SecStatusCode.ItemNotFound)
        {
            record.ValueData = value;
            if (accessible is { } addAvailability)
            {
                record.Accessible = addAvailability;
            }
            status = SecKeyChain.Add(record);

            // Two concurrent writers both miss the update and race to add; the loser sees
            // DuplicateItem. Because the item exists, updating it in place is the intended
            // outcome, without this the caller observes a spurious storage failure.
            if (status == SecStatusCode.DuplicateItem)
            {
                using var recordForUpdate = Query(scope, account);
                status = SecKeyChain.Update(recordForUpdate, changes);
            }
        }
        Check(status);
    }

    /// <summary>
    /// Unlike Write, an existing item is left unchanged and false is returned.
    /// </summary>
    public bool TryAdd(string scope, string account, byte[] bytes)
    {
        ArgumentNullException.ThrowIfNull(bytes);
        using var record = Query(scope, account);
        using var value = NSData.FromArray(bytes);
        record.ValueData = value;
        var status = SecKeyChain.Add(record);
        if (status == SecStatusCode.DuplicateItem)
        {
            return false;
        }
        Check(status);
        return true;
    }

    public void Delete(string scope, string account)
        => DeleteMatching(scope, account);

    public void DeleteScope(string scope)
        => DeleteMatching(scope, account: null);

    private void DeleteMatching(string scope, string? account)
    {
        using var record = Query(scope, account);
        var status = SecKeyChain.Remove(record);
        // Removing something that does not exist counts as success, so deletes can be repeated.
        if (status != SecStatusCode.ItemNotFound)
        {
            Check(status);
        }
    }

    private static void Check(SecStatusCode status)
    {
        if (status == SecStatusCode.Success)
        {
            return;
        }
        // Known statuses are mapped to failure kinds callers can act on; the raw status is kept on
        // the exception in every case.
        var failure = (int)status switch
        {
            -34018 => AppleKeychainFailure.MissingEntitlement,
            -25308 => AppleKeychainFailure.InteractionRequired,
            -25293 => AppleKeychainFailure.Denied,
            -25291 => AppleKeychainFailure.Locked,
            _ => AppleKeychainFailure.NativeFailure,
        };
        throw new AppleKeychainException(failure, (int)status);
    }
}
