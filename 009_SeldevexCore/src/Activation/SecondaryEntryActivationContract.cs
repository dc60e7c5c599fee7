using System;
using System.IO;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Activation;

/// <summary>
/// The activations the secondary (calendar and contacts) entry of the app accepts: webcal subscriptions and
/// calendar or contact files.
/// </summary>
public static class SecondaryEntryActivationContract
{
    /// <summary>
    /// Accepts absolute webcal: and webcals: URIs, kept verbatim for the calendar.
    /// </summary>
    public static bool TryCreateProtocol(Uri uri, out PendingBootstrapActivation activation)
    {
        activation = null;

        if (uri is null || !uri.IsAbsoluteUri)
            return false;

        if (!string.Equals(uri.Scheme, "webcal", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(uri.Scheme, "webcals", StringComparison.OrdinalIgnoreCase))
            return false;

        activation = new PendingBootstrapActivation
        {
            Kind = PendingBootstrapActivationKind.Protocol,
            ProtocolUri = uri.OriginalString,
            Mode = SeldevexApplicationMode.Calendar
        };
        return true;
    }

    /// <summary>
    /// iCalendar files open the calendar, vCard files the contacts; any other extension is not handled.
    /// </summary>
    public static bool TryResolveFileMode(string path, out SeldevexApplicationMode mode)
    {
        mode = default;

        switch (Path.GetExtension(path ?? string.Empty).ToLowerInvariant())
        {
            case ".ics":
                mode = SeldevexApplicationMode.Calendar;
                return true;
            case ".vcf":
                mode = SeldevexApplicationMode.Contact;
                return true;
            default:
                return false;
        }
    }
}
