/*
 * Two exceptions for OAuth token failures: one for a grant that no longer holds, one for a failure
 * that may pass.
 */
namespace Seldevex.Core.Domain.Exceptions;

/// (008's, asked of h-f)
public class OAuthGrantInvalidException : Exception
{
    public OAuthGrantInvalidException(string message, Exception innerException = null) : base(message, innerException) { }
}

public class OAuthTransientException : Exception
{
    public OAuthTransientException(string message, Exception innerException = null) : base(message, innerException) { }
}
