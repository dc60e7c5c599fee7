using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Mail;

namespace Seldevex.Services.Interfaces;

/// <summary>
/// The account's mail rules.
/// </summary>
public interface IMailFilterService
{
    Task CreateFilterAsync(MailFilter filter, CancellationToken cancellationToken = default);
}
