/*
 * SASL mechanism carrying an OAuth token: OAUTHBEARER (RFC 7628) or XOAUTH2.
 */
namespace Seldevex.Core.Domain.Enums;

public enum OAuthSaslMechanism
{
    OAuthBearer,
    XOAuth2,
}
