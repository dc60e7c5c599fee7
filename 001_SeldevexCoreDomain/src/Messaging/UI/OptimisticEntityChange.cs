/*
 * Kind of optimistic entity change: an upsert or a delete.
 */
namespace Seldevex.Core.Domain.Messaging.UI;

public enum OptimisticEntityChange
{
    Upsert,
    Delete
}
