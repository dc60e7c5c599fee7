/*
 * Where a new item goes: ask each time, last used, or a set folder.
 */
namespace Seldevex.Core.Domain.Enums;

public enum NewItemDestinationBehavior
{
    AlwaysAsk,
    LastUsed,
    SpecificFolder,
}
