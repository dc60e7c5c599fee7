using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Interfaces;

/// <summary>
/// Sends a message over the account's own outgoing (SMTP) server.
/// </summary>
public interface ISmtpTransport
{
    Task SendAsync(MailAccount account, MimeMessage message, CancellationToken cancellationToken = default);
}
