/*
 * Checks that a generated socket device key comes back intact from its PKCS#8 private bytes, and
 * that empty, malformed, padded or wrong-curve input makes TryFromPkcs8 return null instead of
 * throwing.
 */
using System.Security.Cryptography;

namespace Seldevex.PushRelay.Socket.Tests;

public sealed class PushRelaySocketDeviceKeysTests
{
    [Fact]
    public void A_stored_key_comes_back_with_its_public_half()
    {
        var key = PushRelaySocketDeviceKeys.Generate();

        var restored = PushRelaySocketDeviceKeys.TryFromPkcs8(key.Pkcs8PrivateKey);

        // The public half is rebuilt from the private bytes alone, so both SPKI encodings must
        // match exactly.
        Assert.Equal(key.PublicKeySpkiBase64, restored!.PublicKeySpkiBase64);
        Assert.Equal(64, restored.PublicKeyFingerprint.Length);
    }

    [Theory]
    [InlineData("empty")]
    [InlineData("garbage")]
    [InlineData("trailing")]
    [InlineData("p384")]
    public void Unusable_bytes_give_no_key(string kind)
    {
        var pkcs8 = kind switch
        {
            "empty" => [],
            "garbage" => [1, 2, 3, 4],
            "trailing" => [.. PushRelaySocketDeviceKeys.Generate().Pkcs8PrivateKey, 0],
            _ => ECDiffieHellman.Create(ECCurve.NamedCurves.nistP384).ExportPkcs8PrivateKey(),
        };

        Assert.Null(PushRelaySocketDeviceKeys.TryFromPkcs8(pkcs8));
    }
}
