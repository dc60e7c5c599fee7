/*
 * Holds the server settings of a custom account: incoming server type and authentication method,
 * outgoing server, CalDAV calendar settings, a concurrent client limit and a connection policy
 * version. MailAccount.ServerInformation refers to an instance.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Shared;

public class CustomServerInformation
{
    public Guid Id { get; set; }
    public string Address { get; set; }
    public CustomIncomingServerType IncomingServerType { get; set; }
    public ImapAuthenticationMethod IncomingAuthenticationMethod { get; set; }
    public string IncomingServerPassword { get; set; }
    public string OutgoingServer { get; set; }
    public string OutgoingServerPassword { get; set; }
    public ImapCalendarSupportMode CalendarSupportMode { get; set; }
    public string CalDavServiceUrl { get; set; }
    public string CalDavUsername { get; set; }
    public string CalDavPassword { get; set; }
    public int MaxConcurrentClients { get; set; }
    public ImapConnectionPolicyVersion ConnectionPolicyVersion { get; set; }
}
