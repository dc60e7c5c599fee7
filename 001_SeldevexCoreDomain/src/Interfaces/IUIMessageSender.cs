/*
 * Sends a message of any class type to the UI.
 */
namespace Seldevex.Core.Domain.Interfaces;

public interface IUIMessageSender
{
    void Send<TMessage>(TMessage message) where TMessage : class;
}
