using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Shared;

public class CustomServerInformation
{
    public Guid Id { get; set; }
    public CustomIncomingServerType IncomingServerType { get; set; }
    public ImapCalendarSupportMode CalendarSupportMode { get; set; }
    public int MaxConcurrentClients { get; set; }
    public ImapConnectionPolicyVersion ConnectionPolicyVersion { get; set; }
}
