/*
 * Describes the settings catalog: which pages are visible, the entries and sections to list, text
 * search over entries, and description strings for root, regular and breadcrumb display.
 */
using System.Collections.Generic;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Settings;

namespace Seldevex.Core.Domain.Interfaces;

public interface ISettingsCatalog
{
    // Visibility is owned by IPlatformCapabilities; CanAccessIntelligence adds the live service check on top.
    IPlatformCapabilities Capabilities { get; }

    bool CanAccessIntelligence { get; }

    bool IsVisible(SeldevexPage page);

    List<SettingsCatalogEntry> GetEntries();

    List<SettingsCatalogSection> GetSections();

    List<SettingsCatalogEntry> Search(string query);

    string RootDescription(SeldevexPage rootPage);

    string Description(SeldevexPage page);

    string BreadcrumbDescription(SeldevexPage page);
}
