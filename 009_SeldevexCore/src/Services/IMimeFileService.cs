/*
 * Loads and saves a stored MIME message by file and account id, and builds the render model the
 * reader displays.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Seldevex.Core.Domain.Models.Reader;
using Seldevex.Services.Models.MailItem;

namespace Seldevex.Core.Services;

public interface IMimeFileService
{
    Task<MimeMessageInformation> GetMimeMessageInformationAsync(Guid fileId, Guid accountId, CancellationToken cancellationToken = default);

    Task<bool> SaveMimeMessageAsync(Guid fileId, MimeMessage mimeMessage, Guid accountId);

    MailRenderModel GetMailRenderModel(MimeMessage message, string mimeLocalPath, MailRenderingOptions options);
}
