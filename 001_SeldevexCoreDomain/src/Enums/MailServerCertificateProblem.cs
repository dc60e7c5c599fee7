/*
 * Certificate failures as combinable bit flags: Expired|UntrustedRoot is 16 + 64 = 80; None (0)
 * means no failure.
 */
namespace Seldevex.Core.Domain.Enums;

[Flags]
public enum MailServerCertificateProblem
{
    None = 0,
    NoCertificate = 1,
    Revoked = 2,
    InvalidSignature = 4,
    HostNameMismatch = 8,
    Expired = 16,
    NotYetValid = 32,
    UntrustedRoot = 64,
    PartialChain = 128,
    RevocationUnknown = 256,
    UnverifiedChain = 512,
    Other = 1024,
}
