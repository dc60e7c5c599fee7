namespace Seldevex.Core.Domain.Enums;

/// <summary>
/// What an Exchange server's authentication probe found; Unknown until it offers modern auth.
/// </summary>
public enum ExchangeAuthCapability
{
    Unknown,
    ModernAuthAvailable,
}
