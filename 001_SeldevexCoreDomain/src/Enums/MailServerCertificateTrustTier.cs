namespace Seldevex.Core.Domain.Enums;

/// <summary>
/// How risky it is to trust a failing server certificate: AllowanceRequired asks the user to allow
/// it, Dangerous also asks for an acknowledgement.
/// </summary>
public enum MailServerCertificateTrustTier
{
    AllowanceRequired,
    Dangerous,
}
