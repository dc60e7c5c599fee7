/*
 * A class for a settings catalog section; it declares no members.
 */
namespace Seldevex.Core.Domain.Models.Settings;

public class SettingsCatalogSection
{
}
