/*
 * Origin of an entity update; Server is the only member.
 */
namespace Seldevex.Core.Domain.Enums;

public enum EntityUpdateSource
{
    Server,
}
