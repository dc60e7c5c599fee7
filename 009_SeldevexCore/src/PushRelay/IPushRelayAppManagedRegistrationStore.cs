namespace Seldevex.Core.PushRelay;

public interface IPushRelayAppManagedRegistrationStore
{
}
