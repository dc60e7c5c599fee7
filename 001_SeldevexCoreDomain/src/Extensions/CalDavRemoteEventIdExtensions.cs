namespace Seldevex.Core.Domain.Extensions;

public static class CalDavRemoteEventIdExtensions
{
    /// <summary>
    /// Separates the UID from the recurrence key in the remote id of a CalDAV occurrence ("uid::20250101T090000Z").
    /// </summary>
    public const string RecurrenceSeparator = "::";

    /// <summary>
    /// The UID the server knows the event by: the remote id without the occurrence's recurrence key.
    /// </summary>
    public static string GetProviderRemoteEventId(this string remoteEventId)
    {
        if (string.IsNullOrEmpty(remoteEventId))
            return remoteEventId;

        var index = remoteEventId.IndexOf(RecurrenceSeparator, StringComparison.Ordinal);
        return index < 0 ? remoteEventId : remoteEventId[..index];
    }
}
