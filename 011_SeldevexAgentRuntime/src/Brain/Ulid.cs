namespace Seldevex.Agent.Runtime.Brain;

public static class Ulid
{
    /// <summary>
    /// Crockford base32 leaves out I, L, O and U.
    /// </summary>
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

    /// <summary>
    /// A 26-character ULID: 48 bits of Unix milliseconds of <paramref name="now"/>, then 80 random
    /// bits, so ids sort by creation time.
    /// </summary>
    public static string NewUlid(DateTimeOffset now)
    {
        var bytes = new byte[16];
        var ms = (ulong)now.ToUnixTimeMilliseconds();
        for (var i = 5; i >= 0; i--)
        {
            bytes[i] = (byte)(ms & 0xFF);
            ms >>= 8;
        }
        System.Security.Cryptography.RandomNumberGenerator.Fill(bytes.AsSpan(6));

        // 128 bits in 26 groups of five, the first group holding the top 3 bits.
        var value = new System.Numerics.BigInteger(bytes, isUnsigned: true, isBigEndian: true);
        var chars = new char[26];
        for (var i = 25; i >= 0; i--)
        {
            chars[i] = Alphabet[(int)(value & 31)];
            value >>= 5;
        }
        return new string(chars);
    }
}
