using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Models.Accounts;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Resolves the final IMAP/SMTP server-transport payload for accounts that
/// require recurring provider calls (e.g. Fastmail's session discovery).
/// Called at creation time so the synchronizer only ever sees an immutable
/// CustomServerInformation snapshot.
/// </summary>
public interface ISpecialImapProviderConfigResolver
{
    /// <summary>
    /// Builds the final custom-server configuration for the account being
    /// created. Implementations may enrich a base configuration (e.g. Fastmail
    /// JMAP discovery) or return a fully self-contained snapshot (e.g.
    /// Advanced IMAP, which persists everything in one payload).
    /// </summary>
    CustomServerInformation GetServerInformation(MailAccount account, AccountCreationDialogResult dialogResult);
}
