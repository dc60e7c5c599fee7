/*
 * Connection policy version of an IMAP server; Corrected is the only member.
 */
namespace Seldevex.Core.Domain.Enums;

public enum ImapConnectionPolicyVersion
{
    Corrected,
}
