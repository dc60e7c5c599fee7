using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Accounts;

namespace Seldevex.Services.Interfaces;

/// <summary>
/// One mail provider's module: its type and what it can do.
/// </summary>
public interface IMailProviderModule
{
    MailProviderType ProviderType { get; }

    MailProviderTraits Traits { get; }
}
