/*
 * Short key strings for push relay payload fields, each one to three letters long.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class PushRelayPayloadKeys
{
    /// <summary>
    /// Every key must stay unique, since two fields sharing a string would collide in the payload.
    /// </summary>
    public const string Version = "v";
    public const string Kind = "t";
    public const string EventId = "eid";
    public const string Folder = "f";
    public const string SubscriptionId = "sid";
    public const string ClientAccountId = "cid";
    public const string MailboxId = "mid";
    public const string Reason = "r";
    public const string Status = "st";
    public const string MonitoringReason = "mr";
    public const string MonitoringMessage = "mm";
    public const string Retryable = "rt";
}
