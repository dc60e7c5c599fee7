/*
 * Checks the socket payload cipher from both sides. The relay derives a key from its P-256 private
 * key, the device's SPKI public key and the device id, then seals a JSON payload into an envelope
 * dictionary. The device derives the matching key from its PKCS#8 key and the relay's JWK, and
 * opens the envelope. Any changed field or a different device id must make Decrypt throw
 * RelaySocketCryptoException.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.PushRelay.Socket.Tests;

public sealed class RelaySocketPayloadCipherTests
{
    private static readonly Guid DeviceId = Guid.NewGuid();
    private static readonly PushRelaySocketDeviceKey Device = PushRelaySocketDeviceKeys.Generate();
    private static readonly ECDiffieHellman Relay = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);

    /// <summary>
    /// Exports only the public point of the shared relay key and base64url-encodes X and Y into a
    /// P-256 EC JWK under the given key id.
    /// </summary>
    private static PushRelaySocketKey RelayJwk(string kid)
    {
        var q = Relay.ExportParameters(false).Q;
        return new PushRelaySocketKey(kid, "EC", "P-256", Base64Url.EncodeToString(q.X), Base64Url.EncodeToString(q.Y));
    }

    private static Dictionary<string, string> Seal(string eventId = "e-1")
    {
        // The key id and the device id go into the relay-side derivation just as they do on the
        // device side, so the two keys match only for the same device.
        var key = RelaySocketPayloadCipher.DeriveRelayKey(Relay.ExportPkcs8PrivateKey(), "k1", Device.PublicKeySpkiBase64, DeviceId);
        return RelaySocketPayloadCipher.Encrypt(key, "k1", """{"t":"pg.message-added.v1","n":3,"ok":true}""", eventId);
    }

    [Fact]
    public void The_device_opens_what_the_relay_sealed_for_it()
    {
        var envelope = Seal();
        Assert.True(RelaySocketPayloadCipher.IsEnvelope(envelope));

        var key = RelaySocketPayloadCipher.DeriveKey(Device.Pkcs8PrivateKey, RelayJwk("k1"), DeviceId);
        var payload = RelaySocketPayloadCipher.Decrypt(envelope, key);

        Assert.Equal("pg.message-added.v1", payload["t"]);
        // Non-string JSON values come back as their JSON text: 3 becomes "3" and true becomes
        // "true". The event id passed to Encrypt comes back under "eid".
        Assert.Equal("3", payload["n"]);
        Assert.Equal("true", payload["ok"]);
        Assert.Equal("e-1", payload["eid"]);
    }

    [Theory]
    [InlineData("c")]
    [InlineData("eid")]
    [InlineData("enc")]
    [InlineData("n")]
    [InlineData("device")]
    public void A_tampered_or_misaddressed_envelope_is_refused(string change)
    {
        var envelope = Seal();
        var deviceId = DeviceId;
        // Each case changes one input: one flipped ciphertext bit, a different eid, another enc
        // value, a malformed n, or a key derived for a different device id.
        switch (change)
        {
            case "c":
                var sealedBytes = Base64Url.DecodeFromChars(envelope["c"]);
                sealedBytes[0] ^= 1;
                envelope["c"] = Base64Url.EncodeToString(sealedBytes);
                break;
            case "eid": envelope["eid"] = "e-2"; break;
            case "enc": envelope["enc"] = "2"; break;
            case "n": envelope["n"] = "short"; break;
            case "device": deviceId = Guid.NewGuid(); break;
        }

        var key = RelaySocketPayloadCipher.DeriveKey(Device.Pkcs8PrivateKey, RelayJwk("k1"), deviceId);
        Assert.Throws<RelaySocketCryptoException>(() => RelaySocketPayloadCipher.Decrypt(envelope, key));
    }

    [Fact]
    public void A_relay_key_that_is_not_P256_EC_is_refused()
        => Assert.Throws<RelaySocketCryptoException>(() =>
            RelaySocketPayloadCipher.DeriveKey(Device.Pkcs8PrivateKey, RelayJwk("k1") with { Crv = "P-384" }, DeviceId));
}
