/*
 * Interface with no members; implementers need provide nothing.
 */
namespace Seldevex.Core.Domain.Interfaces;

public interface IMenuOperation
{
}
