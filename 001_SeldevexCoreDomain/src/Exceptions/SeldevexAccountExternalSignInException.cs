namespace Seldevex.Core.Domain.Exceptions;

/// <summary>
/// Thrown when signing in to the Seldevex account through an outside provider fails; Code names
/// the failure.
/// </summary>
public sealed class SeldevexAccountExternalSignInException : Exception
{
    public SeldevexAccountExternalSignInException(string code, string message) : base(message)
    {
        Code = code;
    }

    public string Code { get; }
}
