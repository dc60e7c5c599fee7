using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.WhatsNew;

namespace Seldevex.Core.Domain.Interfaces;

public interface IWhatsNewService
{
    /// <summary>
    /// This only returns releases; recording a view goes through MarkOpenedForCurrentVersion, which
    /// is what ShouldShowShellEntryAsync depends on.
    /// </summary>
    Task<IReadOnlyList<WhatsNewRelease>> GetReleasesAsync();

    /// <summary>
    /// True when this running version is one whose release notes the user hasn't seen yet.
    /// </summary>
    Task<bool> ShouldShowShellEntryAsync();

    /// <summary>
    /// Records that the user has opened the current version's release notes.
    /// </summary>
    void MarkOpenedForCurrentVersion();
}
