/*
 * A class for custom theme metadata; it declares no members.
 */
namespace Seldevex.Core.Domain.Models.Personalization;

public class CustomThemeMetadata
{
}
