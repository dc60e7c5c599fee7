namespace Seldevex.Core.Domain.Enums;

public enum MailProviderType
{
    Gmail,
    Outlook,
}
