using System;
using Seldevex.Core.Domain;

namespace Seldevex.Core.Services;

/// <summary>
/// Turns an error code of the Seldevex account API (the message of a failed call, optionally followed by ": detail")
/// into text for the user; any other message is returned as it is.
/// </summary>
public static class SeldevexAccountApiErrorTranslator
{
    public static string Translate(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return message;

        var code = message.Split(':', 2)[0].Trim().ToLowerInvariant();

        return code switch
        {
            "quota_exceeded" or "voice_quota_exceeded" => Translator.VoiceBubble_Error_Quota,
            "rate_limited" => Translator.VoiceBubble_Error_RateLimited,
            "forbidden" => Translator.VoiceBubble_Error_AccessDenied,
            _ => message
        };
    }
}
