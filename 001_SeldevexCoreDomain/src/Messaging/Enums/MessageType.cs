/*
 * Splits messages into two kinds: UI messages and server messages.
 */
namespace Seldevex.Core.Domain.Messaging.Enums;

public enum MessageType
{
    UIMessage,
    ServerMessage
}
