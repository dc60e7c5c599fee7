/*
 * Holds an account's OAuth issuer, endpoints, client id, scopes and TrustSource.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Shared;

public class AccountOAuthProfile
{
    public string Issuer { get; set; }
    public string AuthorizationEndpoint { get; set; }
    public string TokenEndpoint { get; set; }
    public string RevocationEndpoint { get; set; }
    public string ClientId { get; set; }
    public string Scopes { get; set; }
    public OAuthTrustSource TrustSource { get; set; }

    /// <summary>
    /// A shallow copy; every property is a string or an enum, so the copy shares no mutable state
    /// with the original.
    /// </summary>
    public AccountOAuthProfile Clone() => (AccountOAuthProfile)MemberwiseClone();
}
