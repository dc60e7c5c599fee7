/*
 * OAuth client id constants grouped by provider: a current and a legacy Outlook id, and desktop
 * mailbox, Apple and Android server ids for Google.
 */
namespace Seldevex.Core.Domain.Models.Authentication;

public static class SeldevexAuthenticationClientIds
{
    public static class Outlook
    {
        public const string Current = "YOUR_OUTLOOK_CURRENT_CLIENT_ID";
        public const string Legacy = "YOUR_OUTLOOK_LEGACY_CLIENT_ID";
    }

    public static class Google
    {
        public const string DesktopMailbox = "YOUR_GOOGLE_DESKTOP_CLIENT_ID";
        public const string Apple = "YOUR_GOOGLE_APPLE_CLIENT_ID";
        public const string AndroidServer = "YOUR_GOOGLE_ANDROID_SERVER_CLIENT_ID";
    }
}
