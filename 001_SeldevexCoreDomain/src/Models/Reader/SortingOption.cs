using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Reader;

/// <summary>
/// Pairs a display title with the sort type it selects.
/// </summary>
public class SortingOption
{
	public SortingOptionType Type { get; set; }
	public string Title { get; set; }

	public SortingOption(string title, SortingOptionType type)
	{
		Title = title;
		Type = type;
	}
}
