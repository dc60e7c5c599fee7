using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// One choice for how far back the first sync reaches, with its label.
/// </summary>
public sealed class InitialSynchronizationRangeOption
{
    public InitialSynchronizationRange Range { get; }
    public string DisplayText { get; }
    public bool IsEverything => Range == InitialSynchronizationRange.Everything;

    public InitialSynchronizationRangeOption(InitialSynchronizationRange range, string displayText)
    {
        Range = range;
        DisplayText = displayText;
    }
}
