namespace Seldevex.Core.Domain.Enums;

/// <summary>
/// Where a new item goes when the user does not pick a place.
/// </summary>
public enum NewItemDestinationBehavior
{
    LastUsed,
    SpecificFolder
}
