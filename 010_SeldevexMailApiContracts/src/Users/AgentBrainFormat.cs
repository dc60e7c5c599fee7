using System;

namespace Seldevex.Mail.Api.Contracts.Users;

public static class AgentBrainFormat
{
    /// <summary>
    /// Matches the six ASCII bytes of Magic, which sit at offsets 0 to 5.
    /// </summary>
    public const int MagicLength = 6;
    public const ushort CurrentFormatVersion = 1;

    public const byte KeySourcePassphrase = 2;

    public const byte KdfArgon2id = 1;

    public const byte FlagGzip = 1 << 0;
    /// <summary>
    /// Header layout: version ushort at 6–7, key source at 8, KDF id at 9, memory int at 10–13,
    /// iterations int at 14–17, parallelism at 18, flags at 19.
    /// </summary>
    public const int FormatVersionOffset = 6;
    public const int KeySourceOffset = 8;
    public const int KdfIdOffset = 9;
    public const int MemoryKiBOffset = 10;
    public const int IterationsOffset = 14;
    public const int ParallelismOffset = 18;
    public const int FlagsOffset = 19;
    public const int SaltOffset = 20;
    public const int SaltLength = 16;
    /// <summary>
    /// Salt covers 20–35, so the nonce starts right after it at 20 + 16 = 36.
    /// </summary>
    public const int NonceOffset = 36;
    public const int NonceLength = 12;
    /// <summary>
    /// The nonce ends at 36 + 12 = 48, which is where the header ends.
    /// </summary>
    public const int HeaderLength = 48;
    public const int TagLength = 16;
    /// <summary>
    /// 48 header bytes plus a 16-byte tag plus at least one ciphertext byte gives 65.
    /// </summary>
    public const int MinPayloadLength = 65;

    public const string ContentType = "application/octet-stream";

    public const string RevisionHeaderName = "X-Seldevex-Brain-Revision";

    public const string ClientVersionHeaderName = "X-Seldevex-Client-Version";

    public static ReadOnlySpan<byte> Magic => "WBRN01"u8;
}
