/*
 * Checks the mail helpers. The tests cover typing attachments by extension, giving attachment
 * cards a label and accent colour, classing senders, and building the certificate trust prompt
 * from a failed server certificate check. The Failure helper fixes one IMAP certificate failure
 * and varies only the tier, the problem flags and the chain details.
 */
using System.Net.Security;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Helpers;
using Seldevex.Core.Domain.Models.Connectivity;
using Seldevex.Core.Domain.Models.Contacts;
using Xunit;

namespace Seldevex.Core.Domain.Tests;

public class MailTests
{
    /// <summary>
    /// Extensions match case-insensitively and a compound archive extension is recognised. A name
    /// that is only the extension counts as Other, not Archive, and no extension or a blank name
    /// gives None.
    /// </summary>
    [Theory]
    [InlineData("Report.PDF", MailAttachmentType.PDF)]
    [InlineData("backup.tar.gz", MailAttachmentType.Archive)]
    [InlineData(".tar.gz", MailAttachmentType.Other)]
    [InlineData("notes.docx", MailAttachmentType.Other)]
    [InlineData("README", MailAttachmentType.None)]
    [InlineData(" ", MailAttachmentType.None)]
    public void Attachments_are_typed_by_their_extension(string name, MailAttachmentType expected)
        => Assert.Equal(expected, AttachmentFileTypeHelper.GetAttachmentType(name));

    [Fact]
    public void Attachment_cards_get_a_short_label_and_an_accent_colour()
    {
        // Labels are uppercased and cut to four characters, and a name that is only an extension
        // works too.
        Assert.Equal("MARK", AttachmentFileTypeHelper.GetExtensionLabel("notes.markdown"));
        Assert.Equal("PDF", AttachmentFileTypeHelper.GetExtensionLabel(".pdf"));
        // Colours are looked up by extension regardless of case; a null name gets the fallback
        // colour.
        Assert.Equal(0x2B579Au, AttachmentFileTypeHelper.GetAccentColor("letter.DOCX"));
        Assert.Equal(0x0078D4u, AttachmentFileTypeHelper.GetAccentColor("photo.png"));
        Assert.Equal(0x6E6E73u, AttachmentFileTypeHelper.GetAccentColor(null!));
    }

    /// <summary>
    /// The same local part is classed as Service or Newsletter depending on the rest of the sender,
    /// and a do-not-reply display name alone makes a Service. A null address and name default to
    /// Person.
    /// </summary>
    [Theory]
    [InlineData("alice@example.com", "Alice Doe", MailSenderKind.Person)]
    [InlineData("noreply@bank.example", "Bank", MailSenderKind.Service)]
    [InlineData("noreply@shop.example", "Shop", MailSenderKind.Newsletter)]
    [InlineData("bob@example.com", "Do Not Reply", MailSenderKind.Service)]
    [InlineData(null, null, MailSenderKind.Person)]
    public void Senders_are_classed_as_person_service_or_newsletter(string? address, string? name, MailSenderKind expected)
    {
        Assert.Equal(expected, MailSenderClassifier.Classify(address!, name!));
        // The All kind matches every sender, including null ones.
        Assert.True(MailSenderClassifier.Matches(MailSenderKind.All, address!, name!));
    }

    /// <summary>
    /// Chain details stay null unless given, and the alternative names are empty, which the prompt
    /// shows as a dash.
    /// </summary>
    private static MailServerCertificateFailure Failure(MailServerCertificateTrustTier tier, MailServerCertificateProblem problems, string? details = null) => new()
    {
        Protocol = MailServerProtocol.Imap,
        Host = "imap.example.com",
        Port = 993,
        Tier = tier,
        Problems = problems,
        PolicyErrors = SslPolicyErrors.RemoteCertificateChainErrors,
        ChainStatusDetails = details!,
        Subject = "CN=imap.example.com",
        SubjectAlternativeNames = "",
        Issuer = "CN=Example CA",
        ValidFromUtc = new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc),
        ValidToUtc = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc),
        CertificateSha256 = "AB12",
        CertificateRawData = [1, 2, 3],
    };

    [Fact]
    public void Certificate_prompt_lists_problems_and_facts_and_asks_more_for_dangerous_certificates()
    {
        var prompt = ServerCertificateTrustPrompt.From(Failure(MailServerCertificateTrustTier.Dangerous,
            MailServerCertificateProblem.HostNameMismatch | MailServerCertificateProblem.UntrustedRoot));

        Assert.True(prompt.IsDangerous);
        Assert.Equal(Translator.IMAPSetupDialog_CertificateDangerousWarning, prompt.Intro);
        Assert.Equal(Translator.Buttons_AcceptAnyway, prompt.AcceptButtonText);
        Assert.Equal(Translator.IMAPSetupDialog_CertificateDangerousAcknowledge, prompt.AcknowledgementText);
        // The host name is filled into the mismatch message, and each flag set gives its own line.
        Assert.Equal([string.Format(Translator.IMAPSetupDialog_CertificateProblem_HostNameMismatch, "imap.example.com"), Translator.IMAPSetupDialog_CertificateProblem_UntrustedRoot], prompt.Problems);
        // Facts hold the protocol in upper case, host and port, subject, a dash for empty
        // alternative names, issuer, validity in universal sortable form, and the fingerprint.
        Assert.Equal(["IMAP", "imap.example.com:993", "CN=imap.example.com", "—", "CN=Example CA", "2025-01-01 00:00:00Z", "2026-01-01 00:00:00Z", "AB12"], prompt.Facts.Select(fact => fact.Value));
        Assert.Equal(Translator.IMAPSetupDialog_CertificateCannotBeTrusted, prompt.BlockedMessage);
    }

    [Fact]
    public void Certificate_prompt_without_a_certificate_or_with_other_errors()
    {
        // Without a certificate the prompt offers plain Trust, asks no acknowledgement and keeps
        // just two facts.
        var missing = ServerCertificateTrustPrompt.From(Failure(MailServerCertificateTrustTier.AllowanceRequired, MailServerCertificateProblem.NoCertificate));
        Assert.Equal(Translator.Buttons_Trust, missing.AcceptButtonText);
        Assert.Equal(string.Empty, missing.AcknowledgementText);
        Assert.Equal(2, missing.Facts.Length);
        Assert.Equal(Translator.IMAPSetupDialog_CertificateNotAvailable, missing.BlockedMessage);

        var other = Failure(MailServerCertificateTrustTier.AllowanceRequired, MailServerCertificateProblem.Other);
        // Other problems with no chain details show the policy error name; given details have
        // their line breaks replaced by spaces.
        Assert.Equal([string.Format(Translator.IMAPSetupDialog_CertificateProblem_Other, "RemoteCertificateChainErrors")], ServerCertificateTrustPrompt.From(other).Problems);
        var detailed = Failure(MailServerCertificateTrustTier.AllowanceRequired, MailServerCertificateProblem.Other, "partial chain\nrevocation offline");
        Assert.Equal([string.Format(Translator.IMAPSetupDialog_CertificateProblem_Other, "partial chain revocation offline")], ServerCertificateTrustPrompt.From(detailed).Problems);
        Assert.Throws<ArgumentNullException>(() => ServerCertificateTrustPrompt.From(null!));
    }
}
