/*
 * Property key names for relay diagnostics: step, outcome, duration in milliseconds, error code,
 * HTTP status, retryability and platform version.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class RelayDiagnosticKeys
{
    public const string Step = "step";
    public const string Outcome = "outcome";
    public const string DurationMs = "durationMs";
    public const string ErrorCode = "errorCode";
    public const string HttpStatus = "httpStatus";
    public const string Retryable = "retryable";
    public const string PlatformVersion = "platformVersion";
}
