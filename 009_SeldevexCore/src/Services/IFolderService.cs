/*
 * Looks up mail folders by id, by account, in batches of ids, or by special type within an
 * account.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Services;

public interface IFolderService
{
    Task<MailItemFolder> GetFolderAsync(Guid folderId);

    Task<List<MailItemFolder>> GetFoldersAsync(Guid accountId);

    /// <summary>
    /// The batch lookup takes a cancellation token; the single-folder and per-account lookups do
    /// not.
    /// </summary>
    Task<List<MailItemFolder>> GetFoldersByIdsAsync(IReadOnlyList<Guid> folderIds, CancellationToken cancellationToken);

    Task<MailItemFolder> GetSpecialFolderByAccountIdAsync(Guid accountId, SpecialFolderType type);
}
