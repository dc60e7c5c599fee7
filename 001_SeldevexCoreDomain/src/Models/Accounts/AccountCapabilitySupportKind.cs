/*
 * Where account capability support comes from: none, the provider, CalDav or CardDav.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public enum AccountCapabilitySupportKind
{
    None,
    Provider,
    CalDav,
    CardDav
}
