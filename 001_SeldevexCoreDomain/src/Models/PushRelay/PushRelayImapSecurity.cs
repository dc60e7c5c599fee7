/*
 * IMAP connection security values for the push relay: SSL, STARTTLS or none.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class PushRelayImapSecurity
{
    public const string Ssl = "ssl";
    public const string StartTls = "starttls";
    public const string None = "none";
}
