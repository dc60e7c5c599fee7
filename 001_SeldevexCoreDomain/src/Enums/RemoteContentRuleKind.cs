/*
 * Whether a remote content rule matches a whole address or a domain.
 */
namespace Seldevex.Core.Domain.Enums;

public enum RemoteContentRuleKind
{
    Address,
    Domain,
}
