/*
 * Empty interface with no members for implementers to provide.
 */
namespace Seldevex.Core.Domain.Interfaces;

public interface IClientMessage
{
}
