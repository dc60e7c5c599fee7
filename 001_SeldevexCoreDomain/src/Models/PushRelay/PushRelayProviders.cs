/*
 * Push relay provider strings: IMAP, Gmail or Graph.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class PushRelayProviders
{
    public const string Imap = "imap";
    public const string Gmail = "gmail";
    public const string Graph = "graph";
}
