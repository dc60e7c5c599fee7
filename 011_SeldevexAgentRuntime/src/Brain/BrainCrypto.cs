using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Konscious.Security.Cryptography;
using Seldevex.Agent.Runtime.Ports;

namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// Argon2id settings stored in each blob header, so a blob can be reopened with the settings it was
/// sealed under even after the defaults change.
/// </summary>
public sealed record BrainKeyParameters(int MemoryKiB, int Iterations, int Parallelism, byte[] Salt)
{
    /// <summary>
    /// Compares every setting and the salt bytes, because record equality on a byte array compares
    /// references, not contents.
    /// </summary>
    public bool SameAs(BrainKeyParameters other)
        => MemoryKiB == other.MemoryKiB
           && Iterations == other.Iterations
           && Parallelism == other.Parallelism
           && Salt.AsSpan().SequenceEqual(other.Salt);
}

public sealed record BrainBlobHeader(
    int FormatVersion,
    bool IsCompressed,
    BrainKeyParameters Parameters,
    byte[] Nonce);

public class BrainBlobInvalidException : Exception
{
    public BrainBlobInvalidException(string message, Exception? inner = null) : base(message, inner)
    {
    }
}

public sealed class BrainKeyMismatchException : Exception
{
    public BrainKeyMismatchException(Exception? inner = null)
        : base("The brain blob was encrypted with another password.", inner)
    {
    }
}

public sealed class BrainBlobTooLargeException : Exception
{
    public int PlainBytes { get; init; }
}

public sealed class BrainCrypto : IBrainBlobCodec
{
    public const int KeyLength = 32;
    public const int MagicLength = 6;
    public const ushort CurrentFormatVersion = 1;
    public const byte KeySourcePassphrase = 2;
    public const byte KdfArgon2id = 1;
    public const byte FlagGzip = 1;
    public const int FormatVersionOffset = 6;
    public const int KeySourceOffset = 8;
    public const int KdfIdOffset = 9;
    public const int MemoryKiBOffset = 10;
    public const int IterationsOffset = 14;
    public const int ParallelismOffset = 18;
    public const int FlagsOffset = 19;
    public const int SaltOffset = 20;
    public const int SaltLength = 16;
    public const int NonceOffset = 36;
    public const int NonceLength = 12;
    /// <summary>
    /// Header layout: magic 0-5, version 6-7, key source 8, KDF id 9, memory 10-13, iterations
    /// 14-17, parallelism 18, flags 19, salt 20-35, nonce 36-47.
    /// </summary>
    public const int HeaderLength = 48;
    public const int TagLength = 16;
    /// <summary>
    /// The smallest blob holds a full header, a tag and at least one body byte; anything shorter is
    /// rejected before any field is read.
    /// </summary>
    public const int MinBlobLength = HeaderLength + TagLength + 1;
    /// <summary>
    /// Limit on the serialized JSON before compression, checked when encrypting only.
    /// </summary>
    public const int MaxPlainBytes = 256 * 1024;
    public const int DefaultMemoryKiB = 64 * 1024;
    public const int DefaultIterations = 3;
    public const int DefaultParallelism = 4;

    public static ReadOnlySpan<byte> Magic => "WBRN01"u8;

    public BrainCrypto(BrainKeyParameters parameters)
    {
        if (parameters.Salt.Length != SaltLength)
            throw new ArgumentException("Brain salts are 16 bytes.", nameof(parameters));

        Parameters = parameters;
    }

    public BrainKeyParameters Parameters { get; }

    public static BrainKeyParameters CreateParameters()
    {
        var salt = new byte[SaltLength];
        RandomNumberGenerator.Fill(salt);
        return new BrainKeyParameters(DefaultMemoryKiB, DefaultIterations, DefaultParallelism, salt);
    }

    public static bool IsBrainBlob(ReadOnlySpan<byte> blob)
        => blob.Length >= MagicLength && blob[..MagicLength].SequenceEqual(Magic);

    public static byte[] DeriveKey(string password, BrainKeyParameters parameters)
    {
        ArgumentException.ThrowIfNullOrEmpty(password);

        // Normalizing to form C first lets the same visible password typed as composed or
        // decomposed characters give the same key.
        var passwordBytes = Encoding.UTF8.GetBytes(password.Normalize(NormalizationForm.FormC));
        try
        {
            using var hash = new Argon2id(passwordBytes)
            {
                Salt = parameters.Salt,
                MemorySize = parameters.MemoryKiB,
                Iterations = parameters.Iterations,
                DegreeOfParallelism = parameters.Parallelism
            };

            return hash.GetBytes(KeyLength);
        }
        finally
        {
            // Wipes the UTF-8 password copy even when key derivation throws.
            CryptographicOperations.ZeroMemory(passwordBytes);
        }
    }

    /// <summary>
    /// Argon2id with the default settings uses 64 MiB and noticeable CPU, so it runs off the
    /// caller's thread; the token only stops a task that has not started yet.
    /// </summary>
    public static Task<byte[]> DeriveKeyAsync(string password, BrainKeyParameters parameters, CancellationToken ct)
        => Task.Run(() => DeriveKey(password, parameters), ct);

    public static BrainBlobHeader ReadHeader(ReadOnlySpan<byte> blob)
    {
        if (blob.Length < MinBlobLength || !IsBrainBlob(blob))
            throw new BrainBlobInvalidException("The content is not a Seldevex brain blob.");

        var formatVersion = BinaryPrimitives.ReadUInt16LittleEndian(blob[FormatVersionOffset..]);
        // Version 0 and any version above the current one are refused, so a newer file fails with
        // a readable message rather than a tag failure.
        if (formatVersion > CurrentFormatVersion || formatVersion == 0)
            throw new BrainBlobInvalidException($"Brain format {formatVersion} needs a newer Seldevex Mail.");
        if (blob[KeySourceOffset] != KeySourcePassphrase)
            throw new BrainBlobInvalidException("Brain key source is not supported.");
        if (blob[KdfIdOffset] != KdfArgon2id)
            throw new BrainBlobInvalidException("Brain key derivation is not supported.");

        var memory = BinaryPrimitives.ReadUInt32LittleEndian(blob[MemoryKiBOffset..]);
        var iterations = BinaryPrimitives.ReadUInt32LittleEndian(blob[IterationsOffset..]);
        var parallelism = blob[ParallelismOffset];
        // Values above int.MaxValue would turn negative when cast to int below, and zero would
        // make derivation meaningless, so both are rejected here.
        if (memory is 0 or > int.MaxValue || iterations is 0 or > int.MaxValue || parallelism == 0)
            throw new BrainBlobInvalidException("Brain key derivation parameters are invalid.");

        return new BrainBlobHeader(
            formatVersion,
            (blob[FlagsOffset] & FlagGzip) != 0,
            new BrainKeyParameters((int)memory, (int)iterations, parallelism, blob.Slice(SaltOffset, SaltLength).ToArray()),
            blob.Slice(NonceOffset, NonceLength).ToArray());
    }

    public byte[] Encrypt(BrainDocument document, byte[] key)
    {
        if (key.Length != KeyLength)
            throw new ArgumentException("Brain keys are 32 bytes.", nameof(key));

        var plain = JsonSerializer.SerializeToUtf8Bytes(document, BrainJsonContext.Default.BrainDocument);
        if (plain.Length > MaxPlainBytes)
            throw new BrainBlobTooLargeException { PlainBytes = plain.Length };

        // Compressed before encryption, since ciphertext does not compress.
        var body = Compress(plain);
        var nonce = new byte[NonceLength];
        RandomNumberGenerator.Fill(nonce);

        // Blob is header, then ciphertext of the same length as the compressed body, then the
        // 16-byte tag.
        var blob = new byte[HeaderLength + body.Length + TagLength];
        var header = blob.AsSpan(0, HeaderLength);
        Magic.CopyTo(header);
        BinaryPrimitives.WriteUInt16LittleEndian(header[FormatVersionOffset..], CurrentFormatVersion);
        header[KeySourceOffset] = KeySourcePassphrase;
        header[KdfIdOffset] = KdfArgon2id;
        BinaryPrimitives.WriteUInt32LittleEndian(header[MemoryKiBOffset..], (uint)Parameters.MemoryKiB);
        BinaryPrimitives.WriteUInt32LittleEndian(header[IterationsOffset..], (uint)Parameters.Iterations);
        header[ParallelismOffset] = (byte)Parameters.Parallelism;
        header[FlagsOffset] = FlagGzip;
        Parameters.Salt.CopyTo(header[SaltOffset..]);
        // The header must be fully written before encryption, because it is passed as associated
        // data and any later change would break the tag.
        nonce.CopyTo(header[NonceOffset..]);

        using var aes = new AesGcm(key, TagLength);
        // Passing the header as associated data means tampering with the version, parameters, salt
        // or nonce makes decryption fail.
        aes.Encrypt(nonce, body, blob.AsSpan(HeaderLength, body.Length), blob.AsSpan(HeaderLength + body.Length, TagLength), header);

        return blob;
    }

    public BrainDocument Decrypt(byte[] blob, byte[] key) => DecryptBlob(blob, key);

    public static BrainDocument DecryptBlob(byte[] blob, byte[] key)
    {
        var header = ReadHeader(blob);
        // Never negative here, because ReadHeader has already required at least header plus tag
        // plus one byte.
        var cipherLength = blob.Length - HeaderLength - TagLength;

        byte[] body = new byte[cipherLength];
        try
        {
            using var aes = new AesGcm(key, TagLength);
            aes.Decrypt(header.Nonce, blob.AsSpan(HeaderLength, cipherLength), blob.AsSpan(HeaderLength + cipherLength, TagLength), body, blob.AsSpan(0, HeaderLength));
        }
        catch (CryptographicException ex)
        {
            throw new BrainKeyMismatchException(ex);
        }

        // Gzip is applied only after the tag check passes, so unauthenticated bytes are never
        // decompressed.
        var plain = header.IsCompressed ? Decompress(body) : body;

        try
        {
            return JsonSerializer.Deserialize(plain, BrainJsonContext.Default.BrainDocument)
                   ?? throw new BrainBlobInvalidException("The brain blob holds no document.");
        }
        catch (JsonException ex)
        {
            throw new BrainBlobInvalidException("The brain blob holds no readable document.", ex);
        }
    }

    private static byte[] Compress(byte[] plain)
    {
        using var output = new MemoryStream();
        // The inner using block has to close the gzip stream before ToArray, which flushes the
        // final block and trailer; leaveOpen keeps the memory stream readable.
        using (var gzip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionLevel.Optimal, leaveOpen: true))
            gzip.Write(plain);
        return output.ToArray();
    }

    private static byte[] Decompress(byte[] body)
    {
        using var input = new MemoryStream(body);
        using var gzip = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress);
        using var output = new MemoryStream();
        gzip.CopyTo(output);
        return output.ToArray();
    }
}
