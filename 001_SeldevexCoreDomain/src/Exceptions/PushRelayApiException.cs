/*
 * Wraps a PushRelayProblem in an exception whose message is the problem's Detail, else its Title,
 * else its Code.
 */
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.Core.Domain.Exceptions;

/// <summary>
/// A problem response of the push relay's API.
/// </summary>
public sealed class PushRelayApiException : Exception
{
    public PushRelayApiException(PushRelayProblem problem, Exception? innerException = null)
        : base(problem.Detail ?? problem.Title ?? problem.Code, innerException) => Problem = problem;

    public PushRelayProblem Problem { get; }

    public string Code => Problem.Code;

    /// <summary>
    /// True when either the code is SignInRequired or the reason is AuthRequired, so either signal
    /// alone is enough.
    /// </summary>
    public bool IsSignInRequired => Code == PushRelayErrorCodes.SignInRequired || Problem.Reason == PushRelayAuthReasons.AuthRequired;
}
