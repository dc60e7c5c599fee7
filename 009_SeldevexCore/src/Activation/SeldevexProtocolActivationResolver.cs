using System;

namespace Seldevex.Core.Activation;

/// <summary>
/// Reads the app's own seldevex: protocol activations.
/// </summary>
public static class SeldevexProtocolActivationResolver
{
    private const string Scheme = "seldevex";

    /// <summary>
    /// seldevex://billing/success, the return address of a completed checkout.
    /// </summary>
    public static bool IsBillingSuccess(Uri uri)
        => uri is { IsAbsoluteUri: true }
           && string.Equals(uri.Scheme, Scheme, StringComparison.OrdinalIgnoreCase)
           && string.Equals(uri.Host, "billing", StringComparison.OrdinalIgnoreCase)
           && string.Equals(uri.AbsolutePath.Trim('/'), "success", StringComparison.OrdinalIgnoreCase);
}
