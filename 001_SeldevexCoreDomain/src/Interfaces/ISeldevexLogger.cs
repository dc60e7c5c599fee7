using System;
using System.Threading.Tasks;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Logging and telemetry contract for the app. operationName and both properties parameters default
/// to null, so every implementation has to accept calls that pass neither. LogDraftUpdateFailure
/// takes only two ids, which keeps message bodies and recipient values out of the log. Add a new
/// method for any draft detail rather than widening this one with content.
/// </summary>
public interface ISeldevexLogger
{
    /// <summary>
    /// Logs structured draft update failures without exposing mail contents or recipient values.
    /// </summary>
    /// <param name="accountId">Account id related to the failure.</param>
    /// <param name="messageId">Message id related to the failure.</param>
    void LogDraftUpdateFailure(Guid accountId, Guid messageId);

    /// <summary>
    /// Common method for reinstantiating logger.
    /// </summary>
    /// <param name="fullLogFilePath">Full path of the file to logger can write.</param>
    void SetupLogger(string fullLogFilePath);

    /// <summary>
    /// Refreshes logging minimum level based on user settings.
    /// </summary>
    void RefreshLoggingLevel();

    /// <summary>
    /// Tracks an app event with optional properties.
    /// </summary>
    /// <param name="eventName">The name of the event to track.</param>
    /// <param name="properties">Optional properties to attach to the event.</param>
    void TrackEvent(string eventName, System.Collections.Generic.Dictionary<string, string> properties = null);

    /// <summary>
    /// Captures and reports an exception with optional context.
    /// </summary>
    /// <param name="exception">The exception to capture.</param>
    /// <param name="operationName">Optional name of the operation where the exception occurred.</param>
    /// <param name="properties">Optional additional properties.</param>
    void CaptureException(Exception exception, string operationName = null, System.Collections.Generic.Dictionary<string, string> properties = null);

    /// <summary>
    /// Uploads a local diagnostic log archive to durable backend log storage.
    /// </summary>
    /// <param name="logArchivePath">Absolute path to the .zip log archive.</param>
    /// <param name="diagnosticId">Stable backend identifier for the uploaded diagnostic run.</param>
    Task UploadDiagnosticLogsAsync(string logArchivePath, string diagnosticId);
}
