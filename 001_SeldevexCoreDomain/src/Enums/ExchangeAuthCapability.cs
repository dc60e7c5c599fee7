namespace Seldevex.Core.Domain.Enums;

public enum ExchangeAuthCapability
{
    ModernAuthAvailable,
}
