namespace Seldevex.Core.Interfaces;

public interface IMailInvitationService
{
}
