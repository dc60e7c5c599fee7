using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.Requests;

/// <summary>
/// A request queued for a synchronizer. Requests without an optimistic UI change leave both hooks empty.
/// </summary>
public abstract class RequestBase : IRequestBase, IUIChangeRequest
{
    public RequestTrace Trace { get; init; }

    public virtual void ApplyUIChanges(IUIMessageSender sender)
    {
    }

    public virtual void RevertUIChanges(IUIMessageSender sender)
    {
    }
}
