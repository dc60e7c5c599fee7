/*
 * Status strings for a relay mailbox: active, needs reauth, or error.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class PushRelayMailboxStatuses
{
    public const string Active = "active";
    public const string NeedsReauth = "needs_reauth";
    public const string Error = "error";
}
