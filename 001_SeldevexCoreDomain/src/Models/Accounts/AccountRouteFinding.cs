/*
 * Outcome of a route lookup, counted as found only when Value is non-empty.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public sealed record AccountRouteFinding(AccountRouteFindingKind Kind, string Value)
{
    public bool IsFound => !string.IsNullOrEmpty(Value);
}
