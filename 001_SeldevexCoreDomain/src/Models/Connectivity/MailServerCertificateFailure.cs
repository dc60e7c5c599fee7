/*
 * Describes one mail server certificate that failed validation: the protocol, host and port
 * involved, the trust tier, the problems and TLS policy errors found, and the certificate's
 * subject, alternative names, issuer, validity window, SHA-256 text and raw bytes. Every property
 * is init-only, so each is set once when the object is created.
 */
using System.Net.Security;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Connectivity;

public sealed class MailServerCertificateFailure
{
    public MailServerProtocol Protocol { get; init; }
    public string Host { get; init; }
    public int Port { get; init; }
    public MailServerCertificateTrustTier Tier { get; init; }
    public MailServerCertificateProblem Problems { get; init; }
    public SslPolicyErrors PolicyErrors { get; init; }
    public string ChainStatusDetails { get; init; }
    public string Subject { get; init; }
    public string SubjectAlternativeNames { get; init; }
    public string Issuer { get; init; }
    public DateTime ValidFromUtc { get; init; }
    public DateTime ValidToUtc { get; init; }
    public string CertificateSha256 { get; init; }
    public byte[] CertificateRawData { get; init; }
}
