using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Shared;

public class AccountOAuthProfile
{
    public string ClientId { get; set; }
    public string Scopes { get; set; }
    public OAuthTrustSource TrustSource { get; set; }

    public AccountOAuthProfile Clone() => (AccountOAuthProfile)MemberwiseClone();
}
