namespace Seldevex.Core.Domain.Models.Intelligence;

using Seldevex.Core.Domain.Enums;

/// <summary>
/// Display-only data for one subscription perk shown in the offers card and area pages.
/// <c>Bucket</c> links a perk to its live usage counter; empty when the perk has no counter.
/// </summary>
public sealed record IntelligencePerk(string Bucket, SeldevexIconGlyph Icon, string Title, string Description, string TrailingText);
