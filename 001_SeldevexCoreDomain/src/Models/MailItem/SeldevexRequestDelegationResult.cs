namespace Seldevex.Core.Domain.Models.MailItem;

/// <summary>
/// What handing a request to the synchronizers gave: null Error when it was queued.
/// </summary>
public class SeldevexRequestDelegationResult
{
    public Exception Error { get; init; }

    public static SeldevexRequestDelegationResult Success { get; } = new();
}
