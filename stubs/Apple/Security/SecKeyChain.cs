// Stand-in for the keychain API of Apple's Security framework (SecRecord, SecKeyChain, SecStatusCode
// as bound by .NET for macOS). Generic-password items live in memory for the life of the process,
// matched on kind, service and account as SecItem* matches them, and every call answers with
// Apple's OSStatus codes.
using Foundation;

namespace Security;

/// <summary>
/// Only five of Security's status codes are defined here.
/// </summary>
public enum SecStatusCode
{
    Success = 0,
    Param = -50,
    InteractionNotAllowed = -25308,
    DuplicateItem = -25299,
    ItemNotFound = -25300,
}

public enum SecKind
{
    GenericPassword,
}

public enum SecAccessible
{
    WhenUnlocked = 0,
    WhenUnlockedThisDeviceOnly = 3,
}

public class SecRecord : NSObject
{
    public SecRecord()
    {
    }

    public SecRecord(SecKind secKind)
    {
        Kind = secKind;
    }

    internal SecKind? Kind { get; }

    public string? Service { get; set; }

    public string? Account { get; set; }

    /// <summary>
    /// This flag is ignored by matching and storage here, so every item shares one list; in
    /// Security it chooses the data protection keychain over the file-based one.
    /// </summary>
    public bool UseDataProtectionKeychain { get; set; }

    public NSData? ValueData { get; set; }

    public SecAccessible? Accessible { get; set; }
}

public static class SecKeyChain
{
    private static readonly List<Item> _items = [];

    /// <summary>
    /// Stand-in control: while true the keychain is locked and every call answers
    /// errSecInteractionNotAllowed, as the data protection keychain does before first unlock.
    /// </summary>
    public static bool IsLocked { get; set; }

    /// <summary>
    /// wantPersistentReference is ignored here: the item's data always comes back, where Security
    /// returns a persistent reference to the item when it is true.
    /// </summary>
    public static NSData? QueryAsData(SecRecord query, bool wantPersistentReference, out SecStatusCode status)
    {
        lock (_items)
        {
            status = Refusal(query);
            if (status != SecStatusCode.Success)
            {
                return null;
            }
            var item = _items.FirstOrDefault(i => i.Matches(query));
            if (item is null)
            {
                status = SecStatusCode.ItemNotFound;
                return null;
            }
            return NSData.FromArray(item.Data);
        }
    }

    public static SecStatusCode Add(SecRecord record)
    {
        lock (_items)
        {
            var status = Refusal(record);
            if (status != SecStatusCode.Success)
            {
                return status;
            }
            if (record.Service is null || record.Account is null)
            {
                return SecStatusCode.Param;
            }
            if (_items.Any(i => i.Matches(record)))
            {
                return SecStatusCode.DuplicateItem;
            }
            _items.Add(new Item(record.Kind!.Value, record.Service, record.Account)
            {
                Data = record.ValueData?.ToArray() ?? [],
                Accessible = record.Accessible ?? SecAccessible.WhenUnlocked,
            });
            return SecStatusCode.Success;
        }
    }

    public static SecStatusCode Update(SecRecord query, SecRecord newAttributes)
    {
        lock (_items)
        {
            var status = Refusal(query);
            if (status != SecStatusCode.Success)
            {
                return status;
            }
            var matches = _items.Where(i => i.Matches(query)).ToList();
            if (matches.Count == 0)
            {
                return SecStatusCode.ItemNotFound;
            }
            foreach (var item in matches)
            {
                if (newAttributes.ValueData is { } data)
                {
                    item.Data = data.ToArray();
                }
                if (newAttributes.Accessible is { } accessible)
                {
                    item.Accessible = accessible;
                }
            }
            return SecStatusCode.Success;
        }
    }

    public static SecStatusCode Remove(SecRecord record)
    {
        lock (_items)
        {
            var status = Refusal(record);
            if (status != SecStatusCode.Success)
            {
                return status;
            }
            return _items.RemoveAll(i => i.Matches(record)) == 0
                ? SecStatusCode.ItemNotFound
                : SecStatusCode.Success;
        }
    }

    private static SecStatusCode Refusal(SecRecord record)
    {
        if (record.Kind is null)
        {
            return SecStatusCode.Param;
        }
        return IsLocked ? SecStatusCode.InteractionNotAllowed : SecStatusCode.Success;
    }

    private sealed class Item(SecKind kind, string service, string account)
    {
        public byte[] Data { get; set; } = [];

        public SecAccessible Accessible { get; set; }

        // Attributes left out of the query match any value, as in SecItemCopyMatching.
        public bool Matches(SecRecord query)
            => query.Kind == kind
               && (query.Service is null || query.Service == service)
               && (query.Account is null || query.Account == account);
    }
}
