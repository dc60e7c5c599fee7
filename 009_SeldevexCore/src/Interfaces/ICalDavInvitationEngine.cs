namespace Seldevex.Core.Interfaces;

public interface ICalDavInvitationEngine
{
}
