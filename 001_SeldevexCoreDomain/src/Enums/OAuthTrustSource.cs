/*
 * Whether OAuth settings were discovered or imported; Discovered is the default.
 */
namespace Seldevex.Core.Domain.Enums;

public enum OAuthTrustSource
{
    Discovered,
    Imported,
}
