/*
 * Turns a certificate validation failure into dialog text ready to display. The constructor is
 * private and every property has a private init, so the static From factory is the only way to
 * build a prompt. From picks wording by trust tier, then fills two lists. DescribeProblems turns
 * each set problem flag into one localized line, and DescribeFacts gives protocol, endpoint and
 * certificate details as label/value pairs. ServerCertificateFact shows a dash for any blank value
 * so every row has content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Connectivity;

/// <summary>
/// One label/value pair shown in the certificate details section of the trust dialog.
/// </summary>
public sealed class ServerCertificateFact
{
    public ServerCertificateFact(string label, string value)
    {
        Label = label;
        // For example, a null Issuer passed in from DescribeFacts shows as a dash instead of an
        // empty cell.
        Value = string.IsNullOrWhiteSpace(value) ? "—" : value;
    }

    public string Label { get; }

    public string Value { get; }
}

/// <summary>
/// Fully localized content for the certificate trust/error dialog.
/// </summary>
public sealed class ServerCertificateTrustPrompt
{
    public string Title { get; private init; } = string.Empty;

    public string Intro { get; private init; } = string.Empty;

    public string ProblemsHeader { get; private init; } = string.Empty;

    public string[] Problems { get; private init; } = Array.Empty<string>();

    public ServerCertificateFact[] Facts { get; private init; } = Array.Empty<ServerCertificateFact>();

    public string Closing { get; private init; } = string.Empty;

    /// <summary>
    /// Non-empty only when the user has to explicitly acknowledge the risks before trusting.
    /// </summary>
    public string AcknowledgementText { get; private init; } = string.Empty;

    public string AcceptButtonText { get; private init; } = string.Empty;

    /// <summary>
    /// From replaces a null raw certificate with an empty array, so readers of this property get an
    /// empty array, not null.
    /// </summary>
    public byte[] CertificateRawData { get; private init; } = Array.Empty<byte>();

    /// <summary>
    /// Chosen apart from the tier: the NoCertificate flag selects the not-available text, and any
    /// other failure selects the cannot-be-trusted text.
    /// </summary>
    public string BlockedMessage { get; private init; } = string.Empty;

    private ServerCertificateTrustPrompt()
    {
    }

    public MailServerCertificateTrustTier Tier { get; private init; }

    public bool IsDangerous => Tier == MailServerCertificateTrustTier.Dangerous;

    public static ServerCertificateTrustPrompt From(MailServerCertificateFailure failure)
    {
        ArgumentNullException.ThrowIfNull(failure);

        // The dangerous tier switches three texts: the warning intro, a non-empty acknowledgement
        // line, and the accept-anyway button label instead of the trust label.
        bool dangerous = failure.Tier == MailServerCertificateTrustTier.Dangerous;

        return new ServerCertificateTrustPrompt
        {
            Tier = failure.Tier,
            Title = Translator.IMAPSetupDialog_CertificateTrustTitle,
            Intro = dangerous
                ? Translator.IMAPSetupDialog_CertificateDangerousWarning
                : Translator.IMAPSetupDialog_CertificateAllowanceRequired_Row0,
            ProblemsHeader = Translator.IMAPSetupDialog_CertificateProblems,
            Problems = DescribeProblems(failure),
            Facts = DescribeFacts(failure),
            Closing = Translator.IMAPSetupDialog_CertificateAllowanceRequired_Row1,
            AcknowledgementText = dangerous ? Translator.IMAPSetupDialog_CertificateDangerousAcknowledge : string.Empty,
            AcceptButtonText = dangerous ? Translator.Buttons_AcceptAnyway : Translator.Buttons_Trust,
            CertificateRawData = failure.CertificateRawData ?? Array.Empty<byte>(),
            BlockedMessage = failure.Problems.HasFlag(MailServerCertificateProblem.NoCertificate)
                ? Translator.IMAPSetupDialog_CertificateNotAvailable
                : Translator.IMAPSetupDialog_CertificateCannotBeTrusted
        };
    }

    /// <summary>
    /// Checks the flags in a fixed order and adds one line per flag that is set. Several problems
    /// can therefore be listed together, in the order of these checks. For example, Expired plus
    /// UntrustedRoot yields the expired line with its local end date, then the untrusted-root line.
    /// </summary>
    private static string[] DescribeProblems(MailServerCertificateFailure failure)
    {
        var flags = failure.Problems;
        var problems = new List<string>();

        if (flags.HasFlag(MailServerCertificateProblem.NoCertificate))
            problems.Add(Translator.IMAPSetupDialog_CertificateNotAvailable);

        if (flags.HasFlag(MailServerCertificateProblem.Revoked))
            problems.Add(Translator.IMAPSetupDialog_CertificateProblem_Revoked);

        if (flags.HasFlag(MailServerCertificateProblem.InvalidSignature))
            problems.Add(Translator.IMAPSetupDialog_CertificateProblem_InvalidSignature);

        if (flags.HasFlag(MailServerCertificateProblem.HostNameMismatch))
            problems.Add(string.Format(Translator.IMAPSetupDialog_CertificateProblem_HostNameMismatch, failure.Host));

        // Expired reports the end of validity and NotYetValid reports the start, which is the
        // bound each check crossed.
        if (flags.HasFlag(MailServerCertificateProblem.Expired))
            problems.Add(string.Format(Translator.IMAPSetupDialog_CertificateProblem_Expired, FormatDate(failure.ValidToUtc)));

        if (flags.HasFlag(MailServerCertificateProblem.NotYetValid))
            problems.Add(string.Format(Translator.IMAPSetupDialog_CertificateProblem_NotYetValid, FormatDate(failure.ValidFromUtc)));

        if (flags.HasFlag(MailServerCertificateProblem.UntrustedRoot))
            problems.Add(Translator.IMAPSetupDialog_CertificateProblem_UntrustedRoot);

        if (flags.HasFlag(MailServerCertificateProblem.PartialChain))
            problems.Add(Translator.IMAPSetupDialog_CertificateProblem_PartialChain);

        if (flags.HasFlag(MailServerCertificateProblem.RevocationUnknown))
            problems.Add(Translator.IMAPSetupDialog_CertificateProblem_RevocationUnknown);

        if (flags.HasFlag(MailServerCertificateProblem.UnverifiedChain))
            problems.Add(Translator.IMAPSetupDialog_CertificateProblem_UnverifiedChain);

        if (flags.HasFlag(MailServerCertificateProblem.Other))
        {
            // Chain status details are preferred, with line breaks turned into spaces so the entry
            // stays on one line; when they are blank, PolicyErrors.ToString() is used.
            string details = string.IsNullOrWhiteSpace(failure.ChainStatusDetails)
                ? failure.PolicyErrors.ToString()
                : failure.ChainStatusDetails.ReplaceLineEndings(" ");

            problems.Add(string.Format(Translator.IMAPSetupDialog_CertificateProblem_Other, details));
        }

        return problems.ToArray();
    }

    private static ServerCertificateFact[] DescribeFacts(MailServerCertificateFailure failure)
    {
        // Protocol and endpoint are listed even when there is no certificate, so the dialog always
        // names the server.
        var facts = new List<ServerCertificateFact>
        {
            new(Translator.IMAPSetupDialog_CertificateProtocol, ProtocolName(failure.Protocol)),
            new(Translator.IMAPSetupDialog_CertificateEndpoint, $"{failure.Host}:{failure.Port}")
        };

        // With no certificate there is nothing else to describe, so only those two facts are
        // returned instead of eight.
        if (failure.Problems.HasFlag(MailServerCertificateProblem.NoCertificate))
            return facts.ToArray();

        facts.Add(new(Translator.IMAPSetupDialog_CertificateSubject, failure.Subject));
        facts.Add(new(Translator.IMAPSetupDialog_CertificateSans, failure.SubjectAlternativeNames));
        facts.Add(new(Translator.IMAPSetupDialog_CertificateIssuer, failure.Issuer));
        // The invariant "u" format gives the same sortable text in every culture, while problem
        // lines use FormatDate in local time.
        facts.Add(new(Translator.IMAPSetupDialog_CertificateValidFrom, failure.ValidFromUtc.ToString("u", CultureInfo.InvariantCulture)));
        facts.Add(new(Translator.IMAPSetupDialog_CertificateValidTo, failure.ValidToUtc.ToString("u", CultureInfo.InvariantCulture)));
        facts.Add(new(Translator.IMAPSetupDialog_CertificateFingerprint, failure.CertificateSha256));

        return facts.ToArray();
    }

    /// <summary>
    /// Known protocols get their usual capitalization, and any other value falls back to its enum
    /// name.
    /// </summary>
    private static string ProtocolName(MailServerProtocol protocol)
        => protocol switch
        {
            MailServerProtocol.Imap => "IMAP",
            MailServerProtocol.Smtp => "SMTP",
            MailServerProtocol.Pop3 => "POP3",
            MailServerProtocol.CalDav => "CalDAV",
            MailServerProtocol.CardDav => "CardDAV",
            _ => protocol.ToString()
        };

    private static string FormatDate(DateTime utc)
    {
        // SpecifyKind marks the value as UTC without shifting its clock time, so a value whose
        // Kind is Local is still converted instead of being returned unchanged by ToLocalTime.
        var normalized = DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        return normalized.ToString("f", CultureInfo.CurrentCulture);
    }
}
