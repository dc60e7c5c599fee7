namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// Base of the messages sent to the UI through IUIMessageSender.
/// </summary>
public abstract record UIMessageBase<T>;
