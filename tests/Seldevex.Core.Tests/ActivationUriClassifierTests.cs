/*
 * Checks how activation strings are sorted into kinds by URI scheme or file extension, and which
 * application mode each kind opens.
 */
using Seldevex.Core.Activation;
using Seldevex.Core.Domain.Enums;
using Xunit;

namespace Seldevex.Core.Tests;

public class ActivationUriClassifierTests
{
    /// <summary>
    /// File extensions match ignoring case and work both as plain paths and as file URIs, but only
    /// rooted paths count. A bare file name is unsupported, and so are blank input and an https
    /// link to a calendar file. The app's own scheme with billing/success is its own kind.
    /// </summary>
    [Theory]
    [InlineData("mailto:ann@example.com?subject=Hi", ActivationUriKind.MailTo)]
    [InlineData("webcal://example.com/team.ics", ActivationUriKind.Webcal)]
    [InlineData("seldevex://billing/success", ActivationUriKind.BillingSuccess)]
    [InlineData("https://example.com/team.ics", ActivationUriKind.Unsupported)]
    [InlineData("/home/ann/Downloads/Invoice.EML", ActivationUriKind.MailFile)]
    [InlineData("/home/ann/party.ics", ActivationUriKind.CalendarFile)]
    [InlineData("file:///home/ann/ann.vcf", ActivationUriKind.ContactFile)]
    [InlineData("/home/ann/notes.txt", ActivationUriKind.Unsupported)]
    [InlineData("party.ics", ActivationUriKind.Unsupported)]
    [InlineData("  ", ActivationUriKind.Unsupported)]
    public void Classifies_protocol_and_file_activations(string value, ActivationUriKind expected)
        => Assert.Equal(expected, ActivationUriClassifier.Classify(value));

    /// <summary>
    /// Billing success opens settings, and Unsupported maps to no mode at all. The mail and
    /// calendar file kinds are not covered by this mapping check.
    /// </summary>
    [Theory]
    [InlineData(ActivationUriKind.MailTo, SeldevexApplicationMode.Mail)]
    [InlineData(ActivationUriKind.Webcal, SeldevexApplicationMode.Calendar)]
    [InlineData(ActivationUriKind.ContactFile, SeldevexApplicationMode.Contact)]
    [InlineData(ActivationUriKind.BillingSuccess, SeldevexApplicationMode.Settings)]
    [InlineData(ActivationUriKind.Unsupported, null)]
    public void Each_supported_kind_opens_its_mode(ActivationUriKind kind, SeldevexApplicationMode? mode)
        => Assert.Equal(mode, ActivationUriClassifier.GetMode(kind));
}
