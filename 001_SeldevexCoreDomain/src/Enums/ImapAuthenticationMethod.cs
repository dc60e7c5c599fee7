namespace Seldevex.Core.Domain.Enums;

public enum ImapAuthenticationMethod
{
    OAuth2,
}
