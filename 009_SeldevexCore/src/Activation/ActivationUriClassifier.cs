/*
 * Maps activation input (a Uri, a raw string or a local file path) to an ActivationUriKind, and
 * GetMode maps that kind to the application mode to open. The string overload trims the input,
 * sends rooted '/' paths to ClassifyFilePath and parses anything else as an absolute URI for the
 * Uri overload, which also routes file URIs to ClassifyFilePath. Input matching no rule yields
 * Unsupported.
 */
using System;
using System.IO;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Activation;

public static class ActivationUriClassifier
{
    public static ActivationUriKind Classify(Uri uri)
    {
        if (uri == null || !uri.IsAbsoluteUri) return ActivationUriKind.Unsupported;
        // File URIs are judged by LocalPath, so a file URI ending in ".eml" classifies as
        // MailFile.
        if (uri.IsFile) return ClassifyFilePath(uri.LocalPath);

        if (string.Equals(uri.Scheme, "mailto", StringComparison.OrdinalIgnoreCase))
            return ActivationUriKind.MailTo;

        // Check billing success BEFORE the generic protocol contract.
        if (SeldevexProtocolActivationResolver.IsBillingSuccess(uri))
            return ActivationUriKind.BillingSuccess;

        // Any URI the secondary-entry contract accepts as a protocol is reported as Webcal.
        if (SecondaryEntryActivationContract.TryCreateProtocol(uri, out _))
            return ActivationUriKind.Webcal;

        return ActivationUriKind.Unsupported;
    }

    public static ActivationUriKind Classify(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return ActivationUriKind.Unsupported;

        var trimmed = value.Trim();

        // Rooted Unix-style paths are classified as files rather than parsed as URIs.
        if (trimmed.StartsWith('/')) return ClassifyFilePath(trimmed);

        // Relative or unparsable strings fail TryCreate and become Unsupported.
        return Uri.TryCreate(trimmed, UriKind.Absolute, out var uri) ? Classify(uri) : ActivationUriKind.Unsupported;
    }

    public static ActivationUriKind ClassifyFilePath(string path)
    {
        if (string.Equals(Path.GetExtension(path), ".eml", StringComparison.OrdinalIgnoreCase))
            return ActivationUriKind.MailFile;

        if (!SecondaryEntryActivationContract.TryResolveFileMode(path, out var mode))
            return ActivationUriKind.Unsupported;

        // Any resolved file mode other than Calendar counts as a contact file.
        return mode == SeldevexApplicationMode.Calendar
            ? ActivationUriKind.CalendarFile
            : ActivationUriKind.ContactFile;
    }

    public static SeldevexApplicationMode? GetMode(ActivationUriKind kind) => kind switch
    {
        ActivationUriKind.MailTo or ActivationUriKind.MailFile => SeldevexApplicationMode.Mail,
        ActivationUriKind.Webcal or ActivationUriKind.CalendarFile => SeldevexApplicationMode.Calendar,
        ActivationUriKind.ContactFile => SeldevexApplicationMode.Contact,
        ActivationUriKind.BillingSuccess => SeldevexApplicationMode.Settings,
        _ => null
    };
}
