/*
 * Record pairing a key with light and dark hex strings.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public sealed record AccountGroupColor(string Key, string LightHex, string DarkHex);
