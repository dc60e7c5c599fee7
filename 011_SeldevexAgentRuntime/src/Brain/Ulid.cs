namespace Seldevex.Agent.Runtime.Brain;

public static class Ulid
{
    /// <summary>
    /// Crockford base32 leaves out I, L, O and U.
    /// </summary>
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
}
