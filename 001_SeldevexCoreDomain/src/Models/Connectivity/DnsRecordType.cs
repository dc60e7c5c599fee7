/*
 * Six DNS record types, named as in DNS itself.
 */
namespace Seldevex.Core.Domain.Models.Connectivity;

public enum DnsRecordType
{
    A,
    AAAA,
    CNAME,
    MX,
    SRV,
    TXT
}
