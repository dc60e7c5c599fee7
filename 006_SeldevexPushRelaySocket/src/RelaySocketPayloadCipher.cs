using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.PushRelay.Socket;

/// <summary>
/// Device envelope leg of the relay protocol. The relay encrypts each event to one device with
/// ECDH (P-256) + HKDF-SHA256 + AES-GCM, because the banner (title, subject, sender, folder names)
/// is content the relay transport must not be able to read. An envelope addressed to another
/// device opens under the wrong key and fails.
///
/// Pure .NET crypto, no WinRT.
/// </summary>
public static class RelaySocketPayloadCipher
{
	/// <summary>Domain-separation string for the HKDF info parameter. Changing it is a protocol break.</summary>
	private const string Info = "winorelay-socket-v1|";

	/// <summary>GCM nonce width.</summary>
	private const int NonceLength = 12;

	/// <summary>
	/// GCM authentication tag width; it sits after the ciphertext in the sealed bytes, so a sealed
	/// buffer is always plaintext length plus 16.
	/// </summary>
	private const int TagLength = 16;
	private const int KeyLength = 32; // AES-256

	/// <summary>
	/// Only checks for the "enc" tag; a tagged envelope that later fails to open is reported by
	/// Decrypt, not here.
	/// </summary>
	public static bool IsEnvelope(IReadOnlyDictionary<string, string> message)
	{
		return message.ContainsKey("enc");
	}

	public static byte[] DeriveKey(byte[] devicePkcs8PrivateKey, PushRelaySocketKey relayKey, Guid deviceId)
	{
		ArgumentNullException.ThrowIfNull(devicePkcs8PrivateKey, nameof(devicePkcs8PrivateKey));
		ArgumentNullException.ThrowIfNull(relayKey, nameof(relayKey));

		// A missing crv or kty is accepted and treated as P-256 EC; only an explicit other value
		// is rejected.
		var curveMatches = relayKey.Crv == null || relayKey.Crv == "P-256";
		var typeMatches = relayKey.Kty == null || relayKey.Kty == "EC";

		if (!curveMatches || !typeMatches)
			throw new RelaySocketCryptoException("Relay key '" + relayKey.Kid + "' is not a P-256 EC key.");

		using var device = ECDiffieHellman.Create();
		device.ImportPkcs8PrivateKey(devicePkcs8PrivateKey, out _);

		using var relay = ECDiffieHellman.Create(new ECParameters
		{
			Curve = ECCurve.NamedCurves.nistP256,
			Q = new ECPoint
			{
				X = Base64Url.DecodeFromChars(relayKey.X.AsSpan()),
				Y = Base64Url.DecodeFromChars(relayKey.Y.AsSpan())
			}
		});

		// Both sides feed the same kid and device id into HKDF, so DeriveKey and DeriveRelayKey
		// yield the same 32 bytes for a matching key pair.
		return Derive(device, relay.PublicKey, relayKey.Kid, deviceId);
	}

	/// <summary>
	/// Relay-side mirror of DeriveKey, taking the device public key as base64 SPKI rather than JWK
	/// coordinates.
	/// </summary>
	public static byte[] DeriveRelayKey(byte[] relayPkcs8PrivateKey, string kid, string deviceSpkiBase64, Guid deviceId)
	{
		using var relay = ECDiffieHellman.Create();
		relay.ImportPkcs8PrivateKey(relayPkcs8PrivateKey, out _);

		using var device = ECDiffieHellman.Create();
		device.ImportSubjectPublicKeyInfo(Convert.FromBase64String(deviceSpkiBase64), out _);

		return Derive(relay, device.PublicKey, kid, deviceId);
	}

	private static byte[] Derive(ECDiffieHellman own, ECDiffieHellmanPublicKey other, string kid, Guid deviceId)
	{
		var sharedSecret = own.DeriveRawSecretAgreement(other);

		try
		{
			// The kid is the salt and the info binds the device id in "D" form, so a key derived
			// for one device or relay key id cannot open another's envelope.
			return HKDF.DeriveKey(
				HashAlgorithmName.SHA256,
				sharedSecret,
				KeyLength,
				Encoding.UTF8.GetBytes(kid),
				Encoding.UTF8.GetBytes(Info + deviceId.ToString("D")));
		}
		finally
		{
			// The raw agreement is wiped whether HKDF succeeds or throws; only the derived key
			// leaves this method.
			CryptographicOperations.ZeroMemory(sharedSecret);
		}
	}

	public static Dictionary<string, string> Decrypt(IReadOnlyDictionary<string, string> envelope, byte[] key)
	{
		ArgumentNullException.ThrowIfNull(envelope, nameof(envelope));
		ArgumentNullException.ThrowIfNull(key, nameof(key));

		// Any version other than "1", including a missing one, is rejected before any decoding.
		if (!envelope.TryGetValue("enc", out var version) || version != "1")
			throw new RelaySocketCryptoException("Unsupported envelope version '" + version + "'.");

		// The event id is the AES-GCM associated data, so an empty one is refused rather than
		// authenticating nothing.
		if (!envelope.TryGetValue("eid", out var eventId) || string.IsNullOrEmpty(eventId))
			throw new RelaySocketCryptoException("The envelope carries no event id (eid), which is the associated data.");

		if (!envelope.TryGetValue("n", out var nonceText) || !envelope.TryGetValue("c", out var cipherText))
			throw new RelaySocketCryptoException("The envelope has no nonce or ciphertext.");

		byte[] nonce;
		byte[] sealedBytes;

		try
		{
			nonce = Base64Url.DecodeFromChars(nonceText.AsSpan());
			sealedBytes = Base64Url.DecodeFromChars(cipherText.AsSpan());
		}
		catch (FormatException ex)
		{
			throw new RelaySocketCryptoException("The envelope is not base64url.", ex);
		}

		// A sealed buffer of exactly 16 bytes is valid and decrypts to an empty plaintext.
		if (nonce.Length != NonceLength || sealedBytes.Length < TagLength)
			throw new RelaySocketCryptoException("The envelope nonce or ciphertext has the wrong length.");

		var plaintext = new byte[sealedBytes.Length - TagLength];

		try
		{
			using var aes = new AesGcm(key, TagLength);
			aes.Decrypt(
				nonce,
				sealedBytes.AsSpan(0, plaintext.Length),
				sealedBytes.AsSpan(plaintext.Length, TagLength),
				plaintext,
				Encoding.UTF8.GetBytes(eventId));
		}
		catch (CryptographicException ex)
		{
			// Tampering, a wrong key or an envelope meant for another device all surface here
			// alike.
			throw new RelaySocketCryptoException("The event could not be authenticated with this device's key.", ex);
		}

		Dictionary<string, string> payload;

		try
		{
			payload = ParsePayload(plaintext);
		}
		catch (JsonException ex)
		{
			throw new RelaySocketCryptoException("The decrypted event is not a JSON object.", ex);
		}
		finally
		{
			// Plaintext is wiped after parsing whether or not parsing throws.
			CryptographicOperations.ZeroMemory(plaintext);
		}

		// An eid inside the payload must equal the authenticated one; when absent, the envelope's
		// eid is added.
		if (payload.TryGetValue("eid", out var payloadEventId) && payloadEventId != eventId)
			throw new RelaySocketCryptoException("The envelope event id does not match the payload.");

		payload.TryAdd("eid", eventId);
		return payload;
	}

	public static Dictionary<string, string> Encrypt(byte[] key, string kid, string payloadJson, string eventId)
	{
		// A fresh random 12-byte nonce per call; reusing a nonce under one key would break GCM.
		var nonce = RandomNumberGenerator.GetBytes(NonceLength);
		var plaintext = Encoding.UTF8.GetBytes(payloadJson);
		var sealedBytes = new byte[plaintext.Length + TagLength];

		using var aes = new AesGcm(key, TagLength);
		aes.Encrypt(
			nonce,
			plaintext,
			sealedBytes.AsSpan(0, plaintext.Length),
			sealedBytes.AsSpan(plaintext.Length, TagLength),
			Encoding.UTF8.GetBytes(eventId));

		return new Dictionary<string, string>(StringComparer.Ordinal)
		{
			["enc"] = "1",
			["kid"] = kid,
			["eid"] = eventId,
			["n"] = Base64Url.EncodeToString(nonce),
			["c"] = Base64Url.EncodeToString(sealedBytes)
		};
	}

	/// <summary>
	/// Every top-level value becomes a string: strings are unwrapped, anything else keeps its raw
	/// JSON text, for example 3 becomes "3" and true becomes "true".
	/// </summary>
	public static Dictionary<string, string> ParsePayload(ReadOnlySpan<byte> json)
	{
		var elements = JsonSerializer.Deserialize(json, RelaySocketJsonContext.Default.DictionaryStringJsonElement);

		// A literal JSON null deserializes to null and is turned into a JsonException, so Decrypt
		// reports it like any other bad JSON.
		if (elements == null)
			throw new JsonException("Payload is null.");

		var result = new Dictionary<string, string>(elements.Count, StringComparer.Ordinal);

		foreach (var (name, value) in elements)
		{
			result[name] = value.ValueKind != JsonValueKind.String
				? value.GetRawText()
				: value.GetString() ?? string.Empty;
		}

		return result;
	}
}

/// <summary>
/// A well-tagged envelope that fails to open or decode, as opposed to one that carries no
/// envelope at all.
/// </summary>
public sealed class RelaySocketCryptoException : Exception
{
	public RelaySocketCryptoException(string message, Exception innerException = null)
		: base(message, innerException) { }
}
