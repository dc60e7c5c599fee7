/*
 * Class declaring no members; instances hold no data at all.
 */
namespace Seldevex.Core.Domain.Models.AutoDiscovery;

public class AutoDiscoverySettings
{
}
