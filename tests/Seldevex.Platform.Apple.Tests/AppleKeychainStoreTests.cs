/*
 * Exercises the keychain store through scope and key pairs. Writing replaces an item, TryAdd only
 * adds missing items, deletes are idempotent, and a scope delete removes only that scope. Stores
 * for different application identities do not see each other's items. A locked keychain surfaces
 * as an AppleKeychainException that carries both a failure kind and the raw status.
 */
using System.Text;
using Seldevex.Core.Domain.Enums;
using Seldevex.Platform.Apple.Security;
using Security;

namespace Seldevex.Platform.Apple.Tests;

public class AppleKeychainStoreTests
{
    private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

    /// <summary>
    /// Each store gets a fresh random identity, so items from other tests or runs cannot collide.
    /// </summary>
    private static AppleKeychainStore NewStore() => new(new AppleApplicationIdentity("test." + Guid.NewGuid().ToString("N")));

    [Fact]
    public void Write_Read_Update_TryAdd_Delete()
    {
        var store = NewStore();

        Assert.Null(store.Read("accounts", "a@example.org"));

        store.Write("accounts", "a@example.org", Bytes("one"));
        Assert.Equal(Bytes("one"), store.Read("accounts", "a@example.org"));

        // A second write replaces the item instead of failing as a duplicate.
        store.Write("accounts", "a@example.org", Bytes("two"), SecureItemAccess.WhenUnlocked);
        Assert.Equal(Bytes("two"), store.Read("accounts", "a@example.org"));

        // TryAdd returns false for an existing item and leaves its value untouched.
        Assert.False(store.TryAdd("accounts", "a@example.org", Bytes("three")));
        Assert.Equal(Bytes("two"), store.Read("accounts", "a@example.org"));
        Assert.True(store.TryAdd("accounts", "b@example.org", Bytes("b")));

        store.Delete("accounts", "a@example.org");
        Assert.Null(store.Read("accounts", "a@example.org"));
        Assert.Equal(Bytes("b"), store.Read("accounts", "b@example.org"));
        // Deleting what is gone is not an error.
        store.Delete("accounts", "a@example.org");
    }

    [Fact]
    public void DeleteScope_RemovesOnlyThatScope_AndIdentitiesDoNotShareItems()
    {
        var store = NewStore();
        var other = NewStore();
        store.Write("tokens", "a", Bytes("a"));
        store.Write("tokens", "b", Bytes("b"));
        store.Write("keys", "a", Bytes("key"));

        // A store under another identity reads null for the same scope and key.
        Assert.Null(other.Read("tokens", "a"));

        store.DeleteScope("tokens");
        // Deleting an already emptied scope again must not throw.
        store.DeleteScope("tokens");

        Assert.Null(store.Read("tokens", "a"));
        Assert.Null(store.Read("tokens", "b"));
        Assert.Equal(Bytes("key"), store.Read("keys", "a"));
    }

    [Fact]
    public void LockedKeychain_ThrowsWithFailureKindAndStatus()
    {
        var store = NewStore();
        // The lock flag is process-wide, so the finally block always clears it for the tests that
        // follow.
        SecKeyChain.IsLocked = true;
        try
        {
            var error = Assert.Throws<AppleKeychainException>(() => store.Read("accounts", "a"));
            Assert.Equal(AppleKeychainFailure.InteractionRequired, error.Failure);
            // The raw status is kept next to the mapped failure kind.
            Assert.Equal(-25308, error.Status);
            Assert.Throws<AppleKeychainException>(() => store.Write("accounts", "a", Bytes("x")));
        }
        finally
        {
            SecKeyChain.IsLocked = false;
        }
    }
}
