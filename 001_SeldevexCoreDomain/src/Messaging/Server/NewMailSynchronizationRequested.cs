using Seldevex.Core.Domain.Models.Synchronization;

namespace Seldevex.Core.Domain.Messaging.Server;

/// <summary>
/// Asks the synchronization host to run a mail synchronization.
/// </summary>
public record NewMailSynchronizationRequested(MailSynchronizationOptions Options);
