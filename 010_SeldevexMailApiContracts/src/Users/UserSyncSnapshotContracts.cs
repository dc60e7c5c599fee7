using System;

namespace Seldevex.Mail.Api.Contracts.Users;

/// <summary>
/// Constants for the encrypted .winosnap wire format.
/// </summary>
public static class SyncSnapshotFormat
{
    /// <summary>
    /// Magic bytes fill offsets 0-5, so the format version field starts at 6.
    /// </summary>
    public const int MagicLength = 6;
    public const ushort CurrentFormatVersion = 1;
    public const byte KeySourceAccountPassword = 1;
    public const byte KeySourcePassphrase = 2;
    public const byte KdfArgon2id = 1;
    public const byte FlagGzip = 0x01;
    /// <summary>
    /// Offsets are fixed; header fields run contiguously, e.g. memory 10-13, iterations 14-17,
    /// parallelism 18, flags 19.
    /// </summary>
    public const int FormatVersionOffset = 6;
    public const int KeySourceOffset = 8;
    public const int KdfIdOffset = 9;
    public const int MemoryKiBOffset = 10;
    public const int IterationsOffset = 14;
    public const int ParallelismOffset = 18;
    public const int FlagsOffset = 19;
    /// <summary>
    /// Salt spans 20-35 and nonce 36-47, giving the 48-byte header.
    /// </summary>
    public const int SaltOffset = 20;
    public const int SaltLength = 16;
    public const int NonceOffset = 36;
    public const int NonceLength = 12;
    public const int HeaderLength = 48;
    public const int TagLength = 16;
    /// <summary>
    /// A valid payload holds the header, the tag and at least one ciphertext byte: 48 + 16 + 1 =
    /// 65.
    /// </summary>
    public const int MinPayloadLength = HeaderLength + TagLength + 1;
    public const string ContentType = "application/octet-stream";
    public const string RevisionHeaderName = "X-Seldevex-Snapshot-Revision";
    public const string ClientVersionHeaderName = "X-Seldevex-Client-Version";
    public const string FileExtension = ".winosnap";

    /// <summary>
    /// Length must equal MagicLength.
    /// </summary>
    public static ReadOnlySpan<byte> Magic => "WSNAP1"u8;
}

/// <summary>
/// Current server state for an account's settings snapshot.
/// </summary>
public sealed record UserSyncSnapshotStatusDto(
    long Revision,
    int FormatVersion,
    int KeySource,
    int PayloadLength,
    string PayloadSha256,
    DateTimeOffset CreatedUtc,
    DateTimeOffset UpdatedUtc,
    string ClientAppVersion);

/// <summary>
/// Body for a write conflict.
/// </summary>
public sealed record UserSyncSnapshotConflictDetailsDto(long CurrentRevision);
