using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Accounts;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// There are four entry points, cloud and file, each with an export and an import form. Each
/// accepts an optional secretPrompt, used when the snapshot key needs a password.
/// </summary>
public interface ISeldevexAccountDataSyncService
{
    /// <summary>
    /// Uploads the local snapshot to Seldevex Cloud. When the manifest key needs a
    /// password and none is cached, the export fails with SnapshotKeyPromptRequired
    /// unless a secretPrompt is provided to supply it.
    /// </summary>
    Task<SeldevexAccountSyncExportResult> ExportAsync(
        SeldevexAccountSyncSelection selection,
        SyncSnapshotSecretPrompt? secretPrompt = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This takes the same selection and optional secretPrompt as ExportAsync. Pass a prompt
    /// whenever the snapshot key may need a password, because a null prompt gives no way to ask for
    /// one.
    /// </summary>
    Task<SeldevexAccountSyncImportResult> ImportAsync(
        SeldevexAccountSyncSelection selection,
        SyncSnapshotSecretPrompt? secretPrompt = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Exports the snapshot to a user-chosen sync file via the platform save picker.
    /// Returns Success = false with UserCancelled = true when the picker was dismissed.
    /// </summary>
    Task<SeldevexAccountSyncFileExportResult> ExportToFileAsync(
        SeldevexAccountSyncSelection selection,
        SyncSnapshotSecretPrompt? secretPrompt = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Imports a snapshot from a sync file's encrypted content — the user-facing
    /// "Import from a file" path for accounts without usable remote sync.
    /// </summary>
    Task<SeldevexAccountSyncImportResult> ImportFromFileAsync(
        byte[] content,
        SyncSnapshotSecretPrompt? secretPrompt = null,
        CancellationToken cancellationToken = default);
}
