/*
 * Kinds of evidence for an account route, such as domain, catalog, MX record or Exchange
 * autodiscover.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public enum AccountRouteEvidence
{
    None,
    Domain,
    Catalog,
    Mx,
    UserRealm,
    ImapHost,
    ExchangeAutodiscover
}
