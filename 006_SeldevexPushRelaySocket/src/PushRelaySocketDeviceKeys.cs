using System;
using System.Security.Cryptography;
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.PushRelay.Socket
{
	/// <summary>
	/// The relay socket's device key: a P-256 key pair. The public half is handed out as a
	/// base64 SubjectPublicKeyInfo; the private half is kept as pkcs8.
	/// </summary>
	public static class PushRelaySocketDeviceKeys
	{
		/// <summary>
		/// Each call makes a new key pair; nothing here stores it, so the caller has to keep the
		/// pkcs8 bytes to reuse the same device key.
		/// </summary>
		public static PushRelaySocketDeviceKey Generate()
		{
			using var ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);

			return new PushRelaySocketDeviceKey(
				ecdh.ExportPkcs8PrivateKey(),
				Convert.ToBase64String(ecdh.ExportSubjectPublicKeyInfo()));
		}

		/// <summary>
		/// Returns null rather than throwing for null, empty, malformed, partly read or non-P-256
		/// input, so callers can fall back to Generate.
		/// </summary>
		public static PushRelaySocketDeviceKey TryFromPkcs8(byte[] pkcs8)
		{
			if (pkcs8 is null || pkcs8.Length == 0) return null;

			try
			{
				using var ecdh = ECDiffieHellman.Create();
				ecdh.ImportPkcs8PrivateKey(pkcs8, out var bytesRead);

				// Trailing bytes after a valid key are rejected rather than ignored.
				if (bytesRead != pkcs8.Length) return null;

				// Only named P-256 keys are accepted.
				var curve = ecdh.ExportParameters(false).Curve;
				if (!curve.IsNamed || curve.Oid.Value != ECCurve.NamedCurves.nistP256.Oid.Value) return null;

				// The caller's array is kept as given, and the public half is re-derived from it.
				return new PushRelaySocketDeviceKey(
					pkcs8,
					Convert.ToBase64String(ecdh.ExportSubjectPublicKeyInfo()));
			}
			catch (CryptographicException)
			{
				return null;
			}
		}
	}
}
