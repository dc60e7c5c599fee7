namespace Seldevex.Mail.Api.Contracts.Common;

/// <summary>
/// Response wrapper; on success only Result is set, on failure ErrorCode, Message and Details.
/// </summary>
public sealed class ApiEnvelope<T>
{
    public bool IsSuccess { get; init; }
    public string? ErrorCode { get; init; }
    public string? Message { get; init; }
    public T? Result { get; init; }
    public object? Details { get; init; }

    /// <summary>
    /// Leaves ErrorCode, Message and Details null.
    /// </summary>
    public static ApiEnvelope<T> Success(T result)
        => new()
        {
            IsSuccess = true,
            Result = result
        };

    /// <summary>
    /// Result stays default; details and message are optional and may be null.
    /// </summary>
    public static ApiEnvelope<T> Failure(string errorCode, object? details = null, string? message = null)
        => new()
        {
            IsSuccess = false,
            ErrorCode = errorCode,
            Message = message,
            Details = details
        };
}

public sealed record InternalErrorDetailsDto(
    string TraceId,
    string ErrorId,
    string ExceptionType,
    object? Cause = null);

public sealed record ValidationFailureDetailsDto(string[] Errors);
